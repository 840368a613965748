/*
 * Shows how far the current project's images have gone to the lab, and lets the user mark
 * photography as finished, which builds a package that describes the job. The finish handler first
 * checks that every image has an upload ID. It then reads EventData.xml from the project folder
 * into an LTEvent, writes eight XML files under DATA, DIAGNOSTIC, GENERAL and SUPPORT subfolders,
 * and zips that folder. When isCvent is false it also asks a presign endpoint for a signed URL and
 * sends the zip with an HTTP PUT through UploadLTFile and UploadObject. Completion is stored per
 * project GUID in LTPhotographyCompleteDates: the Loaded handler reads it to lock the button, and
 * the double-click handler removes it to unlock the button.
 */
using Flow.Controller;
using Flow.Controller.Project;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// Interaction logic for LTEventUploadStatsDlg.xaml
    /// </summary>
    public partial class LTEventUploadStatsDlg : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the same controller that is the window's DataContext; every handler reaches the
        /// current project and the master data context through it.
        /// </summary>
        private ProjectController ProjectController { get; set; }

        private List<String> photogsInvolved { get; set; }

        public LTEventUploadStatsDlg(ProjectController pc)
        {
            // DataContext is set before InitializeComponent, so bindings in the markup resolve
            // against the controller as they are created.
            this.DataContext = pc;
            InitializeComponent();
            ProjectController = pc;
        }

        /// <summary>
        /// Builds and submits the lab package. The early returns all happen before any folder or
        /// file is created, so a failed check leaves the disk untouched.
        /// </summary>
        private void btnPhotographyFinished_Click(object sender, RoutedEventArgs e)
        {
            //Make sure all of the images have uploaded before completing photography
            if (ProjectController.CurrentFlowProject.ImageList.Any(i => string.IsNullOrEmpty(i.SydevexSubjectImageID) || i.ReSydevex == true))
            {
                // An image blocks finishing if it has no upload ID or is flagged ReSydevex for
                // re-sending. An empty list passes this test, because Any is false when there are
                // no elements, which is why the separate empty check follows.
                FlowMessageBox msgBoX2 = new FlowMessageBox("Not Ready", "You can't finalize a project until all images have been uploaded");
                msgBoX2.ShowDialog();
                return;
            }
            // Catches the project with zero images, which passed the upload test above.
            if (!ProjectController.CurrentFlowProject.ImageList.Any())
            {
                FlowMessageBox msgBoX3 = new FlowMessageBox("Not Ready", "You can't finalize a project that has no images");
                msgBoX3.ShowDialog();
                return;
            }

            // isCvent decides where the package goes and how the handler ends. When true, the
            // files are staged under the project's LabUpload folder and completion is recorded
            // without the network upload. When false, they go to a temp subfolder named by a
            // six-character ticket string, and the zip must be accepted by the lab endpoint first.
            bool isCvent = true;

            string eventDataPath = Path.Combine(ProjectController.CurrentFlowProject.DirPath, "EventData.xml");

            LTEvent eventData = null;
            // A missing file leaves eventData null, which is reported below. A file that does not
            // match the LTEvent schema makes Deserialize throw an InvalidOperationException, which
            // this handler does not catch.
            if (File.Exists(eventDataPath))
            {
                String AllData = File.ReadAllText(eventDataPath);
                XmlSerializer serializer = new XmlSerializer(typeof(LTEvent));
                using (StringReader reader = new StringReader(AllData))
                {
                    eventData = (LTEvent)serializer.Deserialize(reader);
                }
            }
            // Reached both when EventData.xml is absent and when it deserializes to null.
            if (eventData == null)
            {
                FlowMessageBox msgBoX4 = new FlowMessageBox("Not Ready", "The event data for this project could not be found");
                msgBoX4.ShowDialog();
                return;
            }

            // The project GUID string becomes the MediaIdentifier in Job.xml and dvd.xml, and its
            // first five characters become part of the zip name.
            string mediaIdentifier = ProjectController.CurrentFlowProject.FlowProjectGuid.ToString();
            // jobDate is reused below for each capture date; dvdDatetime keeps the click time and
            // is written to Job.xml and dvd.xml.
            DateTime jobDate = DateTime.Now;
            string dvdDatetime = jobDate.ToString("yyyy-MM-ddTHH:mm:ss");
            // Login ID when one is set, otherwise the computer name.
            string photographerId = String.IsNullOrEmpty(ProjectController.FlowMasterDataContext.LoginID) ? System.Environment.MachineName : ProjectController.FlowMasterDataContext.LoginID;
            string photographerShortStr = photographerId;
            // A computer name longer than four characters is cut to its last four, so STUDIO-PC12
            // becomes PC12. A name of four characters or fewer leaves the photographer ID in
            // place.
            if (!String.IsNullOrEmpty(System.Environment.MachineName) && System.Environment.MachineName.Length > 4)
            {
                photographerShortStr = System.Environment.MachineName.Substring(System.Environment.MachineName.Length - 4);
            }

            // The project has at least one image here; the cast of DateAssigned below throws if
            // the earliest image has none.
            SubjectImage firstImage = ProjectController.CurrentFlowProject.ImageList.OrderBy(d => d.DateAssigned).First();
            // Serial and model come from the metadata of the earliest-assigned image only and are
            // written into every Capture and into Job.xml. When no matching tag is found they are
            // null, which string concatenation writes as an empty element.
            string cameraSerial = GetCameraSerial(firstImage.ImagePathFullRes);
            string cameraModel = GetCameraModel(firstImage.ImagePathFullRes);


            // Default staging paths; when isCvent is true, both are replaced just below.
            string uploadFolderPath = Path.Combine(Flow.Lib.FlowContext.FlowTempDirPath, TicketGenerator.GenerateTicketString(6));
            // The file name's first five characters of the project GUID plus the job number.
            string pdsZip = Path.Combine(Flow.Lib.FlowContext.FlowTempDirPath, ExtensionUtility.Left(mediaIdentifier, 5) + "_" + eventData.JobNumber + ".zip");
            if (isCvent)
            {
                uploadFolderPath = Path.Combine(ProjectController.FlowController.ProjectController.CurrentFlowProject.DirPath, "LabUpload");
                // For example, a project GUID starting 3f2a9c with job number 12345 gives
                // 3f2a9_12345.zip in the project folder, beside the LabUpload folder rather than
                // inside it.
                pdsZip = Path.Combine(ProjectController.FlowController.ProjectController.CurrentFlowProject.DirPath, ExtensionUtility.Left(mediaIdentifier, 5) + "_" + eventData.JobNumber + ".zip");
            }

            String pdsSubDir = Path.Combine(uploadFolderPath, "DATA");
            string pdsDiagnosticSubDir = Path.Combine(uploadFolderPath, "DIAGNOSTIC");
            string pdsGeneralSubDir = Path.Combine(uploadFolderPath, "GENERAL");
            string pdsSupportSubDir = Path.Combine(uploadFolderPath, "SUPPORT");

            // CreateDirectory succeeds when the folder already exists, so a second run in the same
            // place writes into the same folders, and WriteAllLines overwrites each XML file.
            System.IO.Directory.CreateDirectory(uploadFolderPath);
            System.IO.Directory.CreateDirectory(pdsSubDir);
            System.IO.Directory.CreateDirectory(pdsDiagnosticSubDir);
            System.IO.Directory.CreateDirectory(pdsGeneralSubDir);
            System.IO.Directory.CreateDirectory(pdsSupportSubDir);

            // The package is five DATA files plus one file in each of the other three folders,
            // each built as a list of text lines and written in a single call.
            string capturesXml = Path.Combine(pdsSubDir, "Capture.xml");
            string subjectGroupXml = Path.Combine(pdsSubDir, "Group.xml");
            string jobXml = Path.Combine(pdsSubDir, "Job.xml");
            string ordersXml = Path.Combine(pdsSubDir, "Order.xml");
            string subjectsXml = Path.Combine(pdsSubDir, "Subject.xml");
            string dvdXml = Path.Combine(pdsDiagnosticSubDir, "dvd.xml");
            string typeXml = Path.Combine(pdsGeneralSubDir, "Type.xml");
            string versionXml = Path.Combine(pdsSupportSubDir, "Version.xml");

            //
            // CAPTURE.XML (DATA)
            //
            List<string> captures = new List<string>();
            // Capture.xml gets one Capture element per distinct image file name.
            captures.Add("<Captures>");
            List<String> fileNamesHandled = new List<String>();
            int cap_count = 0;
            foreach (SubjectImage img in ProjectController.CurrentFlowProject.ImageList)
            {
                // Images that share an ImageFileName produce only one Capture, taken from the
                // first such image in list order.
                if (fileNamesHandled.Contains(img.ImageFileName)) continue;
                cap_count++;
                fileNamesHandled.Add(img.ImageFileName);
                // The cast throws if an image has no DateAssigned.
                jobDate = (DateTime)img.DateAssigned;
                jobDate = jobDate.AddDays(0);
                String jobDateStr = jobDate.DayOfYear.ToString("000");
                // photographerShortStr is overwritten with DDDD here. Once any image is processed,
                // the ComputerSerial in Capture.xml and Job.xml is therefore DDDD and not the
                // computer-name suffix worked out above.
                photographerShortStr = "DDDD";
                string imageCaptureFilename = jobDate.Year.ToString() + jobDateStr + ExtensionUtility.Right(photographerShortStr, 4) + "00" + ExtensionUtility.Right(Path.GetFileNameWithoutExtension(img.ImageFileName), 5);  // 4 years

                string capturedImageId = img.SydevexSubjectImageID;
                bool isGroupImage = img.IsGroupImage;
                LTSubject thisSubject = getLTSubject(eventData, img.Subject.SydevexSubjectID);

                // A subject image is SUBJECT with the subject GUID, and a group image is GROUP
                // with the group image GUID. The calibration flag then sets CALIBRATION but keeps
                // whichever GUID was already chosen.
                String frameType = "SUBJECT";
                String segmentID = img.Subject.SubjectGuid.ToString();
                if (isGroupImage == true)
                {
                    frameType = "GROUP";
                    segmentID = img.GroupImageGuid.ToString();
                }
                if (img.FlagCheck("calibration"))
                {
                    frameType = "CALIBRATION";
                }

                captures.Add("          <Capture>");
                captures.Add("             <Frametype>" + frameType + "</Frametype>");
                // The upload ID is used both here and, with .JPG appended, as DSLRFileName. The
                // finish check guarantees it is non-empty for every image.
                captures.Add("             <Uniquekey>" + capturedImageId + "</Uniquekey>");
                captures.Add("             <SegmentId>" + segmentID + "</SegmentId>");
                captures.Add("             <PhotoContentId>" + segmentID + "</PhotoContentId>");
                captures.Add("             <JobNumber>" + eventData.JobNumber + "</JobNumber>");
                // Uses each image's own assigned time, unlike Job.xml, which uses only the
                // earliest image.
                captures.Add("             <CaptureDatetime>" + ((DateTime)img.DateAssigned).ToString("yyyy-MM-ddTHH:mm:ss") + "</CaptureDatetime>");
                captures.Add("             <CameraModel>" + cameraModel + "</CameraModel>");
                captures.Add("             <CameraSerial>" + cameraSerial + "</CameraSerial>");
                captures.Add("             <ComputerSerial>" + photographerShortStr + "</ComputerSerial>");
                // The same Flow version string is written again in Version.xml.
                captures.Add("             <ReleaseVersion>Flow_" + Flow.Lib.FlowContext.GetFlowVersion() + "</ReleaseVersion>"); // This is the flow version
                captures.Add("             <Room></Room>");
                captures.Add("             <PhotographerId>" + photographerId + "</PhotographerId>");
                captures.Add("             <Deleted>N</Deleted>");
                captures.Add("             <CheckMeFlag>N</CheckMeFlag>");
                captures.Add("             <ImageProcessErrorFlag>N</ImageProcessErrorFlag>");
                captures.Add("             <ImageProcessError></ImageProcessError >");
                captures.Add("             <SiblingFlag>N</SiblingFlag>");
                captures.Add("             <PrintasPhotographedFlag>N</PrintasPhotographedFlag>");
                captures.Add("             <ViewScreenCollectionId></ViewScreenCollectionId>");
                captures.Add("             <ViewScreenId></ViewScreenId>");
                captures.Add("             <ThumbNailType>BMP</ThumbNailType>");
                captures.Add("             <ThumbName></ThumbName>");
                captures.Add("             <HiResFiletype>JPG</HiResFiletype>");
                captures.Add("             <DSLRFileName>" + capturedImageId + ".JPG</DSLRFileName>");
                captures.Add("             <X1CorrectedFilename></X1CorrectedFilename >");
                captures.Add("             <X1MaskFilename></X1MaskFilename >");
                captures.Add("             <X1RawForeground></X1RawForeground >");
                captures.Add("             <X1RawBackground></X1RawBackground >");
                captures.Add("             <X1CorrectedReferencefilename></X1CorrectedReferencefilename >");
                captures.Add("             <X1MaskReferenceFileName></X1MaskReferenceFileName >");
                captures.Add("             <Orientation>V</Orientation>");
                captures.Add("             <UIOrientationRotation></UIOrientationRotation >");
                captures.Add("             <OriginalOrientationRotation></OriginalOrientationRotation >");
                captures.Add("             <PlatformType>other</PlatformType>");
                captures.Add("             <ImageProcessWarning>0</ImageProcessWarning >");
                captures.Add("             <MeasuredExposureValuesRGB></MeasuredExposureValuesRGB >");
                captures.Add("         </Capture>");
            }
            captures.Add("</Captures>");
            File.WriteAllLines(capturesXml, captures);


            //
            // SUBJECT.XML (DATA)
            //
            List<string> subjectData = new List<string>();
            // ApoId and AccountName from the event data are escaped for XML; JobNumber is
            // concatenated directly.
            subjectData.Add("<NOCDATA>");
            subjectData.Add("  <ApoId>" + System.Security.SecurityElement.Escape(Convert.ToString(eventData.ApoId)) + "</ApoId>");
            subjectData.Add("  <AccountName>" + System.Security.SecurityElement.Escape(Convert.ToString(eventData.AccountName)) + "</AccountName>");
            subjectData.Add("  <JobNumber>" + eventData.JobNumber + "</JobNumber>");
            subjectData.Add("     <Subjects>");
            foreach (var item in ProjectController.CurrentFlowProject.SubjectList)
            {
                // Only subjects whose upload ID matches a Key in the event data are written. The
                // matched LTSubject supplies the barcode and the retake number.
                LTSubject thisSubject = getLTSubject(eventData, item.SydevexSubjectID);
                if (thisSubject == null)
                {
                    continue;
                }

                subjectData.Add("          <Subject>");
                subjectData.Add("             <SubjectSegmentId>" + item.SubjectGuid.ToString() + "</SubjectSegmentId>");
                subjectData.Add("             <PDS_SubjectKey>" + item.SubjectGuid.ToString() + "</PDS_SubjectKey>");
                subjectData.Add("             <PhotoContentId>" + item.SubjectGuid.ToString() + "</PhotoContentId>");
                subjectData.Add("             <Key>" + item.SydevexSubjectID + "</Key>");
                subjectData.Add("             <SegmentBarcode>" + thisSubject.AlphaNumber.ToString() + "</SegmentBarcode>");

                // List columns to ignore
                String[] ignoreThese = { "TicketCode", "PackageSummary", "AssignedImages" };
                // Every field not in the ignore list becomes an element named by its FieldDesc. A
                // null Value gives an empty element, because Escape returns null for null and
                // concatenation treats null as empty.
                foreach (var d in item.SubjectData)
                {
                    if (ignoreThese.Contains(d.FieldDesc)) continue;
                    subjectData.Add("             <" + d.FieldDesc + ">" + System.Security.SecurityElement.Escape(((object)d.Value)?.ToString()) + "</" + d.FieldDesc + ">");
                }

                subjectData.Add("             <MagicRetakeNumber>" + thisSubject.MagicRetakeNumber + "</MagicRetakeNumber>");
                // Updated is true only for a subject that has a modification date and either has
                // no upload ID or is flagged ReSydevex. For example, a modified subject that is
                // already uploaded and not flagged reports false with an empty DateChanged.
                if (item.DateModified != null && (item.SydevexSubjectID == null || item.ReSydevex == true))
                {
                    subjectData.Add("             <Updated>true</Updated>");
                    subjectData.Add("             <DateChanged>" + ((DateTime)item.DateModified).ToString("yyyy-MM-ddTHH:mm:ss") + "</DateChanged>");
                }
                else
                {
                    subjectData.Add("             <Updated>false</Updated>");
                    subjectData.Add("             <DateChanged/>");
                }
                subjectData.Add("         </Subject>");
            }
            subjectData.Add("        </Subjects>");
            subjectData.Add("</NOCDATA>");
            File.WriteAllLines(subjectsXml, subjectData);

            //
            // SUBJECT_GROUPS.XML (DATA)
            // Only works for Group Image Projects, which are Yearbook package projects
            List<string> groupXML = new List<string>();
            // Group.xml lists only groups that have at least one group image; other groups are
            // left out entirely.
            groupXML.Add("<SubjectGroupList>");
            foreach (Group item in ProjectController.CurrentFlowProject.FlowProjectDataContext.Groups)
            {
                // there should only ever be 1 GroupImage for these group projects
                GroupImage groupImg = item.GroupImages.FirstOrDefault();
                if (groupImg != null)
                {
                    groupXML.Add("    <SubjectGroup>");
                    groupXML.Add("        <GroupSegmentId/>");
                    groupXML.Add("        <PhotoContentId>" + groupImg.GroupImageGuid.ToString() + "</PhotoContentId>");
                    groupXML.Add("        <PDSSubjectGroupId>" + item.GroupGuid.ToString() + "</PDSSubjectGroupId>");
                    groupXML.Add("        <GroupKey></GroupKey>");
                    groupXML.Add("        <GroupType>CLASSROOM</GroupType>");
                    groupXML.Add("        <GroupName>" + System.Security.SecurityElement.Escape(item.GroupDesc) + "</GroupName>");
                    groupXML.Add("        <Active>1</Active>");
                    groupXML.Add("        <DataEntryStart/>");
                    groupXML.Add("        <DataEntryEnd/>");
                    groupXML.Add("        <ManualKeyStrokes/>");
                    groupXML.Add("        <GroupAliasList>");
                    groupXML.Add("            <GroupAlias>");
                    groupXML.Add("                <Type>GROUP_VALUE</Type>");
                    groupXML.Add("                <Value>" + System.Security.SecurityElement.Escape(item.GroupDesc) + "</Value>");
                    groupXML.Add("            </GroupAlias>");
                    groupXML.Add("        </GroupAliasList>");
                    groupXML.Add("        <GroupAdditionalValueList/>");
                    groupXML.Add("        <SubjectList>");
                    // Each member is keyed by its subject GUID, with a fixed Student role and no
                    // row, column or sequence data.
                    foreach (Subject kid in item.Subjects)
                    {
                        groupXML.Add("            <Subject>");
                        groupXML.Add("                <PDSSubjectId>" + kid.SubjectGuid.ToString() + "</PDSSubjectId>");
                        groupXML.Add("                <PhotoContentId>" + groupImg.GroupImageGuid.ToString() + "</PhotoContentId>");
                        groupXML.Add("                <Key>" + kid.SubjectGuid.ToString() + "</Key>");
                        groupXML.Add("                <Role>Student</Role>");
                        groupXML.Add("                <RowPosition />");
                        groupXML.Add("                <ColumnPosition />");
                        groupXML.Add("                <Sequence />");
                        groupXML.Add("                <Deleted>false</Deleted>");
                        groupXML.Add("                <Updated>false</Updated>");
                        groupXML.Add("                <DateChanged/>");
                        groupXML.Add("            </Subject>");
                    }
                    groupXML.Add("        </SubjectList>");
                    groupXML.Add("    </SubjectGroup>");
                }
            }
            groupXML.Add("</SubjectGroupList>");
            File.WriteAllLines(subjectGroupXml, groupXML);

            //
            // ORDERS.XML
            // EMpTY - AKA - <SubjectSegments/>
            //
            List<string> ordersXML = new List<string>();
            // Order.xml is always written and contains only an empty root element.
            ordersXML.Add("<SubjectSegments></SubjectSegments>");
            File.WriteAllLines(ordersXml, ordersXML);

            //
            // JOB.XML (DATA)
            //
            List<string> jobXML = new List<string>();
            // Jobdate and Lastcalibration both use the earliest image's assigned time, while
            // DvdDatetime is the moment the button was clicked.
            jobXML.Add("<Job>");
            jobXML.Add("  <JobNumber>" + eventData.JobNumber + "</JobNumber>");
            jobXML.Add("  <Jobdate>" + ((DateTime)firstImage.DateAssigned).ToString("yyyy-MM-ddTHH:mm:ss") + "</Jobdate>");
            jobXML.Add("  <APOId>" + System.Security.SecurityElement.Escape(Convert.ToString(eventData.ApoId)) + "</APOId>");
            jobXML.Add("  <MediaIdentifier>" + mediaIdentifier + "</MediaIdentifier>");
            jobXML.Add("  <Paystatus>3</Paystatus>");
            jobXML.Add("  <PhotographerId>" + photographerId + "</PhotographerId>");
            jobXML.Add("  <ComputerSerial >" + photographerShortStr + "</ComputerSerial>");
            jobXML.Add("  <DvdDatetime>" + dvdDatetime + "</DvdDatetime>");
            jobXML.Add("  <Roomcount>1</Roomcount>");
            jobXML.Add("  <Lastcalibration>" + ((DateTime)firstImage.DateAssigned).ToString("yyyy-MM-ddTHH:mm:ss") + "</Lastcalibration>");
            jobXML.Add("  <Cameraserial>" + cameraSerial + "</Cameraserial>");
            jobXML.Add("  <OperatingMode>Standard</OperatingMode>");
            // Pose count, pose set, looks and packages are copied straight from EventData.xml.
            jobXML.Add("  <PoseCount>" + eventData.Poses + "</PoseCount>");
            jobXML.Add("  <PoseSet>" + eventData.PoseSet + "</PoseSet>");
            jobXML.Add("  <Retouching>None</Retouching>");
            jobXML.Add("  <Personalization>None</Personalization>");
            jobXML.Add("  <Looks>" + eventData.Looks + "</Looks>");
            jobXML.Add("  <Background></Background>");
            jobXML.Add("  <Packages>" + eventData.Packages + "</Packages>");
            jobXML.Add("  <JobEntry>FOW</JobEntry>");
            jobXML.Add("</Job>");
            File.WriteAllLines(jobXml, jobXML);

            //
            // DVD.XML (DIAGNOSTIC)
            //
            List<string> dvdXML = new List<string>();
            // dvd.xml describes a single disc and records its creation at the click time.
            dvdXML.Add("<Dvd>");
            dvdXML.Add("  <Disc>1 of 1</Disc>");
            dvdXML.Add("  <JobNumber>" + eventData.JobNumber + "</JobNumber>");
            dvdXML.Add("  <AccountName>" + System.Security.SecurityElement.Escape(Convert.ToString(eventData.AccountName)) + "</AccountName>");
            dvdXML.Add("  <Territory>" + eventData.Territory + "</Territory>");
            dvdXML.Add("  <PrismEnabled>" + eventData.PrismEnabled.ToString() + "</PrismEnabled>");
            dvdXML.Add("  <Identifier>" + mediaIdentifier + "</Identifier>");
            dvdXML.Add("  <DvdDatetime>" + dvdDatetime + "</DvdDatetime>");
            dvdXML.Add("  <DVDModified>");
            dvdXML.Add("      <DVDChange>");
            dvdXML.Add("          <Program>FLOW</Program>");
            dvdXML.Add("          <Description>Orignal DVD Creation</Description>");
            dvdXML.Add("          <Date>" + dvdDatetime + "</Date>");
            dvdXML.Add("      </DVDChange>");
            dvdXML.Add("  </DVDModified>");
            dvdXML.Add("</Dvd>");
            File.WriteAllLines(dvdXml, dvdXML);

            //
            // TYPE.XML (GENERAL)
            //
            List<string> typeXML = new List<string>();
            // Type.xml and Version.xml hold fixed values, apart from the Flow version in
            // Version.xml.
            typeXML.Add("<Type>");
            typeXML.Add("  <BusinessType>FLOWUNDERCLASS</BusinessType>");
            typeXML.Add("  <SystemTypeUI>Unknown</SystemTypeUI>");
            typeXML.Add("  <SystemTypeGuid>6d74649e-02c9-488f-9fb0-edc0b39a2ffb</SystemTypeGuid>");
            typeXML.Add("</Type>");
            File.WriteAllLines(typeXml, typeXML);

            //
            // VERSION.XML (SUPPORT)
            //
            List<string> versionXML = new List<string>();
            versionXML.Add("<Versions>");
            versionXML.Add("  <Xmlver>06.07.00</Xmlver>");
            versionXML.Add("  <ReleaseVersion>Flow_" + Flow.Lib.FlowContext.GetFlowVersion() + "</ReleaseVersion>");
            versionXML.Add("  <WCFServiceVersion>0</WCFServiceVersion>");
            versionXML.Add("  <PlugInVersions>0</PlugInVersions>");
            versionXML.Add("  <ThirdPartyVersions>0</ThirdPartyVersions>");
            versionXML.Add("</Versions>");
            File.WriteAllLines(versionXml, versionXML);



            // Zip the whole folder that we created
            bool uploadSTSFlag = false;
            // Zips the staging folder recursively into pdsZip. The null file filter keeps every
            // file, and the regex is the directory filter, so any subdirectory whose path contains
            // incoming, qc, thumbnails, PlCache or backup is left out.
            FastZipEvents zipEvents = new FastZipEvents();
            FastZip zipDe = new FastZip(zipEvents);
            zipDe.CreateZip(pdsZip, uploadFolderPath, true, null, @"^((?!incoming|qc|thumbnails|PlCache|backup).)*$");

            if (!isCvent)
            {
                // MD5 of the zip, Base64-encoded. The same value goes into the presign query
                // string and into the content-md5 header of the PUT, so the zip must not change
                // between the two requests.
                string md5Hash;
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    var stream = new FileStream(pdsZip, FileMode.Open);
                    md5Hash = System.Convert.ToBase64String(md5.ComputeHash(stream));
                    stream.Close();
                }

                // The Base64 hash is URL-encoded because Base64 can contain +, / and =. The
                // request always names the upload PDS_DATA.zip, whatever the local zip is called.
                string requestUrlNewLT = Flow.Properties.Settings.Default.LTPresignUrl + "?uploadType=BatchComplete&eventID=" + eventData.JobNumber +
                    "&computerSerial=" + photographerShortStr + "&mediaId=" + mediaIdentifier + "&uploadFileName=PDS_DATA.zip" +
                    "&md5=" + System.Web.HttpUtility.UrlEncode(md5Hash) +
                    "&contentType=application%2Fzip";

                WebHeaderCollection headers;
                List<ImageUploadHeader> sasHeaders;

                // The same four headers are kept twice: as a WebHeaderCollection for the presign
                // GET, and as ImageUploadHeader items that UploadLTFile extends for the PUT.
                headers = new WebHeaderCollection();
                headers.Add("X-LTCallingUser", "FLOW");
                headers.Add("x-apigw-api-id", "YOUR_API_GATEWAY_ID");
                headers.Add("authGroup", "YOUR_AUTH_GROUP");
                headers.Add("authToken", "YOUR_AUTH_TOKEN");

                sasHeaders = new List<ImageUploadHeader>();
                sasHeaders.Add(new ImageUploadHeader("X-LTCallingUser", "FLOW"));
                sasHeaders.Add(new ImageUploadHeader("x-apigw-api-id", "YOUR_API_GATEWAY_ID"));
                sasHeaders.Add(new ImageUploadHeader("authGroup", "YOUR_AUTH_GROUP"));
                sasHeaders.Add(new ImageUploadHeader("authToken", "YOUR_AUTH_TOKEN"));

                HttpWebRequest requestPresignNewLT = (HttpWebRequest)System.Net.WebRequest.Create(new Uri(requestUrlNewLT));
                requestPresignNewLT.AllowAutoRedirect = true;
                requestPresignNewLT.Method = "GET";

                if (sasHeaders.Any((ImageUploadHeader ih) => ih.header == "content-md5"))
                {
                    sasHeaders.First((ImageUploadHeader ih) => ih.header == "content-md5").value = md5Hash;
                }
                // Assigning the collection replaces the request's headers with the four set above.
                requestPresignNewLT.Headers = headers;

                string responseFromServerNewLT = "";
                try
                {
                    // The response body is parsed as LTUploadFile, whose signedURL is the PUT
                    // target, and uploadSTSFlag takes the result of that upload. A WebException
                    // from the presign call, or from UploadObject's request stream, leaves the
                    // flag false and leads to the failure message below.
                    using (WebResponse response = requestPresignNewLT.GetResponse())
                    {
                        using (Stream dataStream = response.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(dataStream))
                            {
                                responseFromServerNewLT = reader.ReadToEnd();
                                JavaScriptSerializer serializer = new JavaScriptSerializer();
                                LTUploadFile response2 = serializer.Deserialize<LTUploadFile>(responseFromServerNewLT);
                                uploadSTSFlag = UploadLTFile(response2, sasHeaders, pdsZip, "application/zip", md5Hash);
                            }
                        }
                    }
                }
                catch (System.Net.WebException)
                {
                }


            }



            // The completion time is stored under the project GUID and saved before the message is
            // shown, so the Loaded handler finds it when the dialog opens again. Setting
            // DialogResult then closes a window that was opened with ShowDialog.
            if (uploadSTSFlag || isCvent)
            {
                DateTime onOffTime = DateTime.Now;
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.LTPhotographyCompleteDates.Add(ProjectController.CurrentFlowProject.FlowProjectGuid.ToString(), onOffTime.ToString());
                ProjectController.FlowMasterDataContext.SavePreferences();
                FlowMessageBox msgBox = new FlowMessageBox("Photography Finished", "Projected has been finalized and sent to the lab");
                msgBox.ShowDialog();
                btnPhotographyFinished.IsEnabled = false;
                lblPhotographyActive.Content = "Job Submitted to Lab at: " + onOffTime.ToString();
                DialogResult = true;
                return;
            }
            else
            {
                // Nothing is recorded and the finish button stays enabled, so the user can try
                // again.
                FlowMessageBox msgBox = new FlowMessageBox("UPLOAD FAILED", "WARNING, Not able to upload data to the Lab\n\nPlease Check your internet connection and try again\n");
                msgBox.ShowDialog();
            }
        }

        /// <summary>
        /// Copies the caller's headers so the presign list is left unchanged, then adds
        /// content-type and content-md5 for the signed PUT.
        /// </summary>
        private bool UploadLTFile(LTUploadFile fileUploadParams, List<ImageUploadHeader> headers, String fileToSend, String contentType, String md5Hash)
        {
            List<ImageUploadHeader> newHeaders = new List<ImageUploadHeader>();
            newHeaders.AddRange(headers);
            newHeaders.Add(new ImageUploadHeader("content-type", contentType));
            newHeaders.Add(new ImageUploadHeader("content-md5", md5Hash));
            return UploadObject(fileToSend, fileUploadParams.signedURL, newHeaders);
        }

        /// <summary>
        /// Streams a file to a URL with PUT and reports true only for a 200 OK response.
        /// Content-type is set through the ContentType property because HttpWebRequest rejects
        /// Content-Type in its Headers collection; every other header is added by name.
        /// </summary>
        public static bool UploadObject(String filePath, String url, List<ImageUploadHeader> headers)
        {
            HttpWebRequest request = System.Net.WebRequest.Create(url) as HttpWebRequest;
            request.Method = "PUT";
            foreach (ImageUploadHeader header in headers)
            {
                if (header.header == "content-type")
                {
                    request.ContentType = header.value;
                }
                else
                {
                    request.Headers.Add(header.header, header.value);
                }
            }
            using (Stream requestStream = request.GetRequestStream())
            {
                try
                {
                    // The file is copied in 8000-byte chunks, and a read or write failure returns
                    // false. GetRequestStream sits outside this try, so its exceptions reach the
                    // caller.
                    byte[] buffer = new byte[8000];
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        int bytesRead = 0;
                        while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            requestStream.Write(buffer, 0, bytesRead);
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            try
            {
                // GetResponse throws a WebException for error statuses, which the outer catch
                // turns into false. A success status other than 200 also ends at false.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    try
                    {
                        StreamReader reader = new StreamReader(response.GetResponseStream());
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            return true;
                        }

                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Linear search of the event's subjects that returns the first one whose Key equals the
        /// given key, or null when none matches.
        /// </summary>
        private LTSubject getLTSubject(LTEvent eventInfo, string key)
        {
            foreach (var item in eventInfo.Subjects.Subject)
            {
                if (item.Key == key)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Scans every metadata directory of the file in order and returns the first non-empty
        /// description of a tag whose name contains Camera Serial Number or Body Serial Number, or
        /// null when none is found. An unreadable or unsupported file makes MetadataExtractor
        /// throw, which is not caught here.
        /// </summary>
        private string GetCameraSerial(string imagePathFullRes)
        {
            foreach (var directory in MetadataExtractor.ImageMetadataReader.ReadMetadata(imagePathFullRes))
                foreach (var tag in directory.Tags)
                {
                    if (tag.Name.Contains("Camera Serial Number") || tag.Name.Contains("Body Serial Number"))
                    {
                        if (!String.IsNullOrEmpty(tag.Description))
                            return tag.Description;
                    }
                }

            return null;
        }

        /// <summary>
        /// Same scan as GetCameraSerial, with a different name test. For example, a tag named Lens
        /// Model is not taken, because it neither contains Camera Model nor equals Model.
        /// </summary>
        private string GetCameraModel(string imagePathFullRes)
        {
            foreach (var directory in MetadataExtractor.ImageMetadataReader.ReadMetadata(imagePathFullRes))
                foreach (var tag in directory.Tags)
                {
                    if (tag.Name.Contains("Camera Model") || tag.Name.Equals("Model"))
                    {
                        if (!String.IsNullOrEmpty(tag.Description))
                            return tag.Description;
                    }
                }

            return null;
        }

        /// <summary>
        /// Closes with a false result and leaves the project unchanged.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Closes at once when no project is open. A project already marked complete shows its
        /// stored time and has the finish button disabled; in both cases the stats are then
        /// refreshed.
        /// </summary>
        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            if (ProjectController.CurrentFlowProject == null)
            {
                this.Close();
                return;
            }
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.LTPhotographyCompleteDates.ContainsKey(ProjectController.CurrentFlowProject.FlowProjectGuid.ToString()))
            {
                lblPhotographyActive.Content = "Job Submitted to Lab at: " + ProjectController.FlowMasterDataContext.PreferenceManager.Application.LTPhotographyCompleteDates[ProjectController.CurrentFlowProject.FlowProjectGuid.ToString()];
                btnPhotographyFinished.IsEnabled = false;
            }
            UpdateStats();
        }

        private void UpdateStats()
        {
            // Starts a thread whose only work is to hand the stats update to the project's
            // dispatcher.
            Thread STAThread = new Thread(new ThreadStart(() =>
            {
                UpdateStatsBG();
            }));
            STAThread.SetApartmentState(ApartmentState.MTA);
            STAThread.Start();
        }

        private void UpdateStatsBG()
        {
            if (ProjectController != null && ProjectController.CurrentFlowProject != null)
            {
                // Invoke blocks the worker thread until the update finishes, and all controls are
                // touched on the dispatcher thread, as WPF requires.
                ProjectController.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    // Refresh is disabled while the counts are computed and enabled again at the
                    // end of the same call.
                    btnRefresh.IsEnabled = false;
                    
                    lblheader.Text = "Event Upload Status:\n" + ProjectController.CurrentFlowProject.Organization.OrganizationName + " - " + ProjectController.CurrentFlowProject.FlowProjectName + "\n" + ProjectController.CurrentFlowProject.FlowProjectDesc;
                    
                    lblSubsInProject.Content = ProjectController.CurrentFlowProject.SubjectList.Count.ToString();
                    // Counts come from the project data context: all images, and then those with a
                    // non-empty upload ID that are not flagged ReSydevex.
                    lblImgsPhotographed.Content = ProjectController.CurrentFlowProject.FlowProjectDataContext.SubjectImages.Count().ToString();
                    lblImgsSentToSydevex.Content = ProjectController.CurrentFlowProject.FlowProjectDataContext.SubjectImages.Where(i => (i.SydevexSubjectImageID != null && i.SydevexSubjectImageID != "" && i.ReSydevex != true)).Count().ToString();
                    // A subject counts as photographed when HasAssignedImages is true.
                    lblSubsPhotographed.Content = ProjectController.CurrentFlowProject.SubjectList.Count(s => s.HasAssignedImages == true).ToString();
    
                    lblComputerID.Content = "Local Project Stats (" + ProjectController.FlowMasterDataContext.LoginID + ")";
                    
                    // The comparison is on the label text, so the border turns green only when the
                    // two counts are equal, such as 120 and 120; 119 of 120 shows red.
                    if (lblImgsSentToSydevex.Content.ToString() == lblImgsPhotographed.Content.ToString())
                    {
                        brdImageCounts.Background = new SolidColorBrush(Colors.Green);
                    }
                    else
                    {
                        brdImageCounts.Background = new SolidColorBrush(Colors.Red);
                    }

                    btnRefresh.IsEnabled = true;
                }));
            }
        }


        /// <summary>
        /// Opens the project's page in the default browser when the project has an upload project
        /// ID; nothing happens otherwise.
        /// </summary>
        private void lblheader_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!String.IsNullOrEmpty(ProjectController.CurrentFlowProject.SydevexProjectID))
                System.Diagnostics.Process.Start("https://projects.example/projects/" + ProjectController.CurrentFlowProject.SydevexProjectID);
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Runs the same update path as the Loaded handler.
            UpdateStats();
        }
        /// <summary>
        /// Undoes a completion mark after confirmation: the stored time is removed and saved, and
        /// the finish button is enabled again so the package can be rebuilt and sent.
        /// </summary>
        private void lblPhotographyActive_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.LTPhotographyCompleteDates.ContainsKey(ProjectController.CurrentFlowProject.FlowProjectGuid.ToString()))
            {
                FlowMessageBox msgBox2 = new FlowMessageBox("Please Confirm", "Are you sure you want to unmark this as submitted?");
                bool? resultsShip = msgBox2.ShowDialog();
                if (resultsShip == true)
                {
                    ProjectController.FlowMasterDataContext.PreferenceManager.Application.LTPhotographyCompleteDates.Remove(ProjectController.CurrentFlowProject.FlowProjectGuid.ToString());
                    ProjectController.FlowMasterDataContext.SavePreferences();
                    lblPhotographyActive.Content = "Photography Active";
                    btnPhotographyFinished.IsEnabled = true;

                }
            }
        }
    }
}
