/*
 * Runs an automatic print loop on a background thread. Callers push subjects into ImageQueue, and
 * about once a second the loop, via the UI dispatcher, turns one subject into a layout from the
 * chosen layout file. When the printer has no pending jobs, it also prints one queued layout. A
 * run first asks for a printer with a print dialog, then previews the first layout, which must be
 * accepted before anything is queued. Stop or a rejected preview clears keepRunning, the loop
 * ends, and the stop handler resets state and raises AutoPrintStopped. StartOne runs the same loop
 * but ends it once the layout queue drains, keeping the printer choice for later runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NLog;
using Flow.Controller.Project;
using Flow.Designer.Lib.Service;
using Flow.Designer.Model;
using Flow.Lib.AsyncWorker;
using Flow.Lib.Persister;
using Flow.Schema.LinqModel.DataContext;
using Flow.Service;
using Flow.View.Dialogs;

namespace Flow.Controller.Capture
{
    public class AutoPrintController
    {
        /// <summary>
        /// Dialog rebuilt from the saved printer settings and used for the job-count check before
        /// each print; null makes the next run rebuild it.
        /// </summary>
        private PrintDialog pDialog { get; set; }
        /// <summary>
        /// The dialog the user confirmed; it survives one-only runs so the printer prompt is
        /// skipped, and each layout is printed through it.
        /// </summary>
        public PrintDialog tempDialog { get; set; }
        private Dispatcher dispatcher { get; set; }
        public Queue<Subject> ImageQueue { get; set; }
        public Queue<Layout> LayoutsToPrint { get; set; }
        public Flow.Designer.Lib.Service.DisplayableFile displayableFile { get; set; }
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private ProjectController ProjectController { get; set; }
        /// <summary>
        /// Written from Stop, LoadLayout and SendToPrinter and read by the worker loop; clearing it
        /// ends the loop after its current pass.
        /// </summary>
        private bool keepRunning = true;

        /// <summary>
        /// Starts with an empty delegate so Invoke never finds the event null; it is raised with
        /// null event args.
        /// </summary>
        public event EventHandler<RunWorkerCompletedEventArgs> AutoPrintStopped =
            delegate { };

        public AutoPrintController(Dispatcher disp, ProjectController progController)
        {
            ProjectController = progController;
            dispatcher = disp;
        }

        public void Start(Flow.Designer.Lib.Service.DisplayableFile dfile)
        {
            displayableFile = dfile;
            keepRunning = true;

            // Each run starts with fresh empty queues, so anything left from an earlier run is
            // dropped.
            var newThread = new System.Threading.Thread(() =>
                    {

                        // Add Printing Stuff to view model
                        ImageQueue = new Queue<Subject>();

                        LayoutsToPrint = new Queue<Layout>();


                        System.Threading.Thread.Sleep(100);
                        AutoPrintEngine();
                        AutoPrintEngine_Stopped();
                        return;
                    }
                );

            // As a background thread it does not keep the process alive at exit; all UI work is
            // still marshalled to dispatcher.
            newThread.SetApartmentState(ApartmentState.STA);
            newThread.IsBackground = true;
            newThread.Start();
            logger.Info("Auto Print scan process started");
        }

        /// <summary>
        /// True during a one-only run: it blocks further StartOne calls and ends the run once the
        /// layout queue empties. It also keeps the dialogs and preview confirmation when the run
        /// stops.
        /// </summary>
        bool doOneOnly = false;

        public void StartOne(Flow.Designer.Lib.Service.DisplayableFile dfile)
        {
            if (doOneOnly == true) return;
            doOneOnly = true;

            displayableFile = dfile;
            keepRunning = true;

            var newThread = new System.Threading.Thread(() =>
            {

                // Add Printing Stuff to view model
                ImageQueue = new Queue<Subject>();

                LayoutsToPrint = new Queue<Layout>();


                System.Threading.Thread.Sleep(100);
                AutoPrintEngine();
                AutoPrintEngine_Stopped();
                return;
            }
                );

            newThread.SetApartmentState(ApartmentState.STA);
            newThread.IsBackground = true;
            newThread.Start();
            logger.Info("Auto Print scan process started (one only)");
        }

        public void Stop()
        {
            keepRunning = false;
        }

        private void AutoPrintEngine_Stopped()
        {
            // After a normal run the printer choice and preview confirmation are cleared, so the
            // next Start prompts for both again; after a one-only run they are kept.
            if (doOneOnly == false)
            {
                pDialog = null;
                tempDialog = null;
                confirmedFirstPrint = false;
            }
            doOneOnly = false;
            keepRunning = false;
            AutoPrintStopped.Invoke(this, null);
            logger.Info("Auto Print scan process stopped");
        }

        private void AutoPrintEngine()
        {
            try
            {
                bool result = true;

                if ((result == true) && (pDialog == null))
                {
                    if (tempDialog == null)
                    {
                        // Invoke is synchronous, so result and the saved printer fields are set
                        // before the code below reads them; cancelling the dialog sets result
                        // false and the run ends before the loop.
                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            tempDialog = new PrintDialog();
                            result = tempDialog.ShowDialog().Value;

                            if (result == false)
                            {
                                tempDialog = null;
                                return;
                            }
                            else
                            {
                                // Server, queue name, copy count and ticket are kept in fields so
                                // pDialog can be rebuilt without showing the dialog again.
                                pserver = tempDialog.PrintQueue.HostingPrintServer;
                                pserverName = tempDialog.PrintQueue.Name;
                                copyCount = tempDialog.PrintTicket.CopyCount.Value;
                                pTicket = tempDialog.PrintTicket;

                            }
                            return;
                        }));
                    }

                    // Also reached when tempDialog survives a one-only run: pDialog is rebuilt
                    // from the saved fields, e.g. a copy count of 2 chosen once carries into the
                    // new ticket.
                    if (tempDialog != null)
                    {
                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            pDialog = new PrintDialog();
                            pDialog.PrintQueue = new PrintQueue(pserver, pserverName);
                            pDialog.PrintTicket = pTicket;
                            pDialog.PrintTicket.CopyCount = copyCount;

                            return;
                        }));
                    }
                }

                if (result == false) return;

                // Each pass handles at most one subject and one print job on the UI thread, then
                // waits a second; an exception ends the loop, but the thread still runs the stop
                // handler.
                while (keepRunning == true)
                {
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        GenerateLayout();
                        PrintLayout();
                    }));

                    Thread.Sleep(1000);

                }

            }
            catch (Exception e)
            {
                logger.ErrorException("Exception occured.", e);
            }
        }

        private PrintServer pserver;
        private string pserverName = "";
        private int copyCount = 1;
        private PrintTicket pTicket;

        public void PrintLayout()
        {
            if (LayoutsToPrint.Count > 0)
            {
                logger.Info("Print Layout");
                SendToPrinter();
            }
        }

        public void SendToPrinter()
        {
            logger.Info("Sending layout to printer");
            bool isBusy = false;
            logger.Info("about to get print queue status");
            // Refresh updates NumberOfJobs; any pending job, even one from another program, skips
            // this pass and leaves the layout queued for the next.
            pDialog.PrintQueue.Refresh();
            if (pDialog.PrintQueue.NumberOfJobs == 0)
            {
                logger.Info("print queue is not busy");
                isBusy = false;
            }
            else
            {
                logger.Info("print queue IS busy");
                isBusy = true;
            }

            if (isBusy == true) return;

            logger.Info("getting next print job from list of layouts to print (" + LayoutsToPrint.Count.ToString() + " layout in the list)");
            // The layout leaves the queue before printing, so a failed print is not retried.
            Layout layoutToPrint = LayoutsToPrint.Dequeue();
            try
            {

                
                // Printing goes through tempDialog; pDialog served only for the status check
                // above.
                layoutToPrint.SendToPrinter(tempDialog);
                logger.Info("Layout was sent to printer: " + layoutToPrint.ItemName);

            }
            catch (Exception e)
            {
                // A failure whose message contains "printing was canceled" is ignored; any other
                // is shown to the user and logged.
                if (e.Message.ToLower().Contains("printing was canceled") == false)
                {
                    new FlowMessageBox("Print Error", "There was a problem printing.\n\n" + e.Message) { CancelButtonVisible = false }.ShowDialog();
                    logger.ErrorException("There was a problem printing", e);
                }
            }

            Thread.Sleep(1000);

            // In a one-only run, printing the last queued layout ends the loop and drops pDialog;
            // tempDialog stays, so the next run skips the printer prompt.
            if ((doOneOnly == true) && (LayoutsToPrint.Count==0))
            {
                pDialog = null;
                keepRunning = false;
            }

        }

        /// <summary>
        /// Set once a run's first preview is accepted; later layouts are queued without preview.
        /// </summary>
        private bool confirmedFirstPrint = false;
        
        public void GenerateLayout()
        {
            Subject sub = null;
            // Takes one subject per call; a subject with IsNew set is dequeued and discarded.
            if (ImageQueue.Count > 0)
                sub = ImageQueue.Dequeue();
            if (sub == null)
            {
                return;
            }

            if (sub.IsNew) return;

            logger.Info("Generating layout");
            LoadLayout(displayableFile, sub);
            
        }

        /// <summary>
        /// Deserializes a Layout from the XML file and attaches the current project's image types
        /// and dynamic fields; the subject is set only when given.
        /// </summary>
        public static Layout BuildLayoutFromFile(string xmlFile, ProjectController controller, Flow.Designer.Model.Project.Subject sub=null)
        {
            var layout = ObjectSerializer.FromXmlFile<Layout>(xmlFile);
            layout.ImageTypes = Flow.Designer.Model.Project.ImageTypes.Build(controller.FlowMasterDataContext,
                                                                              controller.CurrentFlowProject);
            layout.DesignerDynamicFields = Flow.Designer.Model.Project.DesignerDynamicFields.Build(controller.CurrentFlowProject);
            if (sub != null)
            {
                layout.Subject = sub;
            }

            return layout;
        }
        protected void LoadLayout(Flow.Designer.Lib.Service.DisplayableFile layoutFile, Subject sub)
        {
            // With no layout file, the already dequeued subject is not printed.
            if (layoutFile == null) return;
            logger.Info("Loading layout - {0}", layoutFile.ToString());

            Layout layout = null;
            layout = BuildLayoutFromFile(layoutFile.FileInfo.FullName, ProjectController, sub.ToDesignerSubject());

            // Only a run's first layout is previewed; rejecting it clears keepRunning, so the
            // layout is not queued and the loop stops.
            if (confirmedFirstPrint == false)
            {
                var preview = new PreviewLayout(layout.ToCanvas(300, LayoutRenderQuality.drawingVisual).ToPngBytes());
                if (preview.ShowDialog().Value == false)
                {
                    confirmedFirstPrint = false;
                    keepRunning = false;
                }

            }
            if (keepRunning == true)
            {
                confirmedFirstPrint = true;
                LayoutsToPrint.Enqueue(layout);
            }
        }
    }
}
