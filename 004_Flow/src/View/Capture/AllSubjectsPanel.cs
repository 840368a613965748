/*
 * Builds a searchable list of the open project's subjects and narrows it by typed text, letter
 * buttons, a grouping value (teacher, grade, class and so on), an unphotographed-only box and
 * spoken commands. AllSubjects lazily turns the project's subjects into SubSearch rows.
 * searchForText and searchForGrouping each restart _filteredSubjects from that list, filter and
 * sort it, then raise property changes so the bound lists re-read FilteredSubjects and
 * FilteredGrouping. Text searches are deferred onto a short-lived worker thread after a one-second
 * pause, while grouping searches run directly on the calling thread. Speech results and all
 * control work from other threads are marshalled onto the project's MainDispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Speech.Recognition;
using System.Globalization;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Dialogs;
using System.Threading;
using Flow.Lib;
using Flow.Controller;

namespace Flow.View.Capture
{
    /// <summary>
    /// Interaction logic for AllSubjectsPanel.xaml
    /// </summary>
    public partial class AllSubjectsPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Names offered in the grouping combo box. Each entry must equal one of the literal
        /// comparisons in FilteredGrouping, searchForText and searchForGrouping, or selecting it
        /// loads no grouping values and applies no grouping filter.
        /// </summary>
        public List<string> GroupingOptions { get; set; }

        /// <summary>
        /// Starts five days in the future. The first search thread to wake therefore sees it more
        /// than a second ahead of the clock. That thread returns without searching and sets it to
        /// the current time. Nothing else writes it, so from fifteen seconds after that moment,
        /// each searchForText call resets threadCount to zero before adding its own thread.
        /// </summary>
        private DateTime lastKeyStroke = DateTime.Now.AddDays(5);

        /// <summary>
        /// Ensures the controller event subscriptions and the first TurnOnVoice happen once,
        /// although WPF can raise Loaded again when the control re-enters the visual tree.
        /// </summary>
        private bool loaded = false;
        /// <summary>
        /// The current speech engine, or null while voice search is off or before the listener task
        /// has created one. TurnOnVoice and TurnOffVoice unhook, dispose and null it on the main
        /// dispatcher.
        /// </summary>
        private SpeechRecognitionEngine recognizer = null;
        /// <summary>
        /// Set by a worker thread around searchForTextBG. Any other worker that gets past the
        /// thread-count check waits in 200 ms steps while it is true, so filter passes never
        /// overlap.
        /// </summary>
        private bool searchInProgress = false;
        /// <summary>
        /// Count of pending search threads, raised by searchForText and lowered by each thread as
        /// it exits. Example: three keystrokes 0.3 s apart raise it to 3. The first thread wakes at
        /// 1.0 s, sees 3 and quits, leaving 2. The second wakes at 1.3 s, sees 2 and quits, leaving
        /// 1. Only the third, waking at 1.6 s, runs the search.
        /// </summary>
        private int threadCount = 0;

        /// <summary>
        /// Cache of SubSearch rows for the current project. Reset and Refresh set it to null so the
        /// next AllSubjects read rebuilds it from the project.
        /// </summary>
        private List<SubSearch> _allSubjects { get; set; }
        /// <summary>
        /// The empty list is stored before GetSubjectList runs. GetSubjectList adds to that same
        /// list, and its nested calls to searchForText read AllSubjects again; because the list is
        /// already stored, they see it instead of starting another build.
        /// </summary>
        public List<SubSearch> AllSubjects
        {
            get
            {
                if (_allSubjects == null)
                {
                    _allSubjects = new List<SubSearch>();
                    GetSubjectList();
                }
                return _allSubjects;
            }
        }
        /// <summary>
        /// Holds the lowercased grouping value last clicked, or null for a blank-value button or a
        /// voice search. Text, letter and reset paths set it to an empty string. Refresh, sort
        /// change and visibility change repeat searchForGrouping when it is non-empty and the text
        /// search otherwise.
        /// </summary>
        public string LastGroupingClicked { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called from the worker thread in searchForTextBG as well as from the UI thread.
        /// </summary>
        protected void SendPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private FlowController _flowController { get; set; }
        /// <summary>
        /// Resolved on first use from the DataContext, which must be a CaptureDockPanel or null,
        /// since any other type makes the cast throw. It stays null, and is retried on the next
        /// read, until a DataContext is set.
        /// </summary>
        private FlowController FlowController
        {
            get
            {
                if (_flowController == null)
                {
                    CaptureDockPanel dp = (CaptureDockPanel)DataContext;
                    if (dp != null)
                    {
                        _flowController = dp.FlowController;
                    }
                }
                return _flowController;
            }
        }

        public List<string> Alphabet
        {
            // Letters for the letter buttons. A new list is built on every read, and Alpha_Click
            // lowercases the chosen letter before appending it.
            get
            {
                return new List<string>() { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };
            }
        }

        private List<SubSearch> _filteredSubjects { get; set; }
        public List<SubSearch> FilteredSubjects
        {
            get
            {
                // Until a project is open the bound list receives null.
                if ((FlowController == null) || (FlowController.ProjectController == null) || (FlowController.ProjectController.CurrentFlowProject == null))
                {
                    return null;
                }
                // Before any search has run, the whole subject list is shown.
                if (_filteredSubjects == null)
                {
                    _filteredSubjects = AllSubjects;
                }
                // The unphotographed filter is applied again on every read. That lets
                // chkUnphotographedOnly_Checked and the hot-folder handler change what is shown
                // with only a property-change notification.
                if ((chkUnphotographedOnly.IsChecked ?? false) == true)
                {
                    return _filteredSubjects.Where(s => s.ImageCount == 0).ToList();
                }
                return _filteredSubjects;
            }
        }

        private List<string> _filteredGrouping { get; set; }
        public List<string> FilteredGrouping
        {
            get
            {
                // Returns null until a project is open.
                if ((FlowController == null) || (FlowController.ProjectController == null) || (FlowController.ProjectController.CurrentFlowProject == null))
                {
                    return null;
                }
                // Values are loaded from the project only while the cache is null, which
                // cmbgrouping_SelectionChanged and Reset arrange. searchForText otherwise replaces
                // the cache with a filtered, sorted copy. cmbgrouping.SelectedItem must be set
                // here because it is dereferenced.
                if (_filteredGrouping == null)
                {
                    if ((cmbgrouping.SelectedItem.ToString() == "Teacher") && (FlowController.ProjectController.CurrentFlowProject.UniqueTeachers != null))
                    {
                        _filteredGrouping = FlowController.ProjectController.CurrentFlowProject.UniqueTeachers.ToList();
                    }
                    if ((cmbgrouping.SelectedItem.ToString() == "Grade") && (FlowController.ProjectController.CurrentFlowProject.UniqueGrades != null))
                    {
                        _filteredGrouping = FlowController.ProjectController.CurrentFlowProject.UniqueGrades.ToList();
                    }
                    if ((cmbgrouping.SelectedItem.ToString() == "Class") && (FlowController.ProjectController.CurrentFlowProject.UniqueClasses != null))
                    {
                        _filteredGrouping = FlowController.ProjectController.CurrentFlowProject.UniqueClasses.ToList();
                    }
                    // Both "Homeroom" and "Home Room" read UniqueHomerooms, matching the two field
                    // names GetSubjectList accepts for the same Homeroom value. If no case
                    // matches, the cache stays null and the grouping list is empty.
                    if ((cmbgrouping.SelectedItem.ToString() == "Homeroom") && (FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms != null))
                    {
                        _filteredGrouping = FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms.ToList();
                    }
                    if ((cmbgrouping.SelectedItem.ToString() == "Home Room") && (FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms != null))
                    {
                        _filteredGrouping = FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms.ToList();
                    }
                    if ((cmbgrouping.SelectedItem.ToString() == "Coach") && (FlowController.ProjectController.CurrentFlowProject.UniqueCoaches != null))
                    {
                        _filteredGrouping = FlowController.ProjectController.CurrentFlowProject.UniqueCoaches.ToList();
                    }
                    if ((cmbgrouping.SelectedItem.ToString() == "Team") && (FlowController.ProjectController.CurrentFlowProject.UniqueTeams != null))
                    {
                        _filteredGrouping = FlowController.ProjectController.CurrentFlowProject.UniqueTeams.ToList();
                    }
                }
                return _filteredGrouping;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AllSubjectsPanel"/> class.
        /// </summary>
        public AllSubjectsPanel()
        {
            GroupingOptions = new List<string>() { "Teacher", "Grade", "Homeroom", "Class", "Coach", "Team" };

            this.InitializeComponent();
            
            lstFilteredSubs.UpdateLayout();
            // cmbgrouping exists only after InitializeComponent, so its ItemsSource is assigned
            // here and not before.
            cmbgrouping.ItemsSource = GroupingOptions;
        }

        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SendPropertyChanged("GroupingOptions");
            // Selecting the first option ("Teacher") gives FilteredGrouping and searchForText a
            // SelectedItem to compare. When the index actually changes,
            // cmbgrouping_SelectionChanged also clears the grouping cache.
            cmbgrouping.SelectedIndex = 0;

            txtAllSubjectsSearch.Focus();

            lstFilteredSubs.UpdateLayout();

            // If the DataContext is not set by the first Loaded, FlowController is null and the
            // subscriptions wait for a later Loaded. TurnOnVoice reads
            // CurrentFlowProject.MainDispatcher, so a project must be open by the time this block
            // runs.
            if (!loaded && FlowController != null)
            {
                FlowController.ProjectController.PropertyChanged += ProjectController_PropertyChanged;
                FlowController.CaptureController.HotfolderController.HotfolderImageDeleted += HotfolderController_HotfolderImageDeleted;
                FlowController.CaptureController.HotfolderController.HotfolderImageAssigned += HotfolderController_HotfolderImageAssigned;
                FlowController.CaptureController.CaptureDockPanel.pnlSubjectImages.SubjectImageList.DataContextChanged += PnlSubjectImages_DataContextChanged;
                loaded = true;
                TurnOnVoice();
            }
        }

        private void ProjectController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // On a new project, Reset drops the cached subjects and rebuilds them from the new
            // project. The voice engine is then restarted so its grammar lists the new names. The
            // rebuild inside Reset already calls TurnOnVoice once, and each call disposes the
            // engine it finds before starting another.
            if (e.PropertyName == "CurrentFlowProject")
            {
                FlowController.ProjectController.CurrentFlowProject.PropertyChanged += CurrentFlowProject_PropertyChanged;
                Reset();
                TurnOnVoice();
            }
        }

        private void PnlSubjectImages_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void CurrentFlowProject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void CurrentSubject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void HotfolderController_HotfolderImageDeleted(object sender, Lib.Helpers.EventArgs<System.Collections.ObjectModel.Collection<string>> e)
        {
        }

        private void HotfolderController_HotfolderImageAssigned(object sender, Lib.Helpers.EventArgs<System.Collections.ObjectModel.Collection<string>> e)
        {
            // The row for the current subject is found by ticket code, and its image count is
            // copied from the subject's image list. If that subject is not cached, no row changes.
            // The event's file list is not read.
            SubSearch foundSub = AllSubjects.FirstOrDefault(sa => sa.TicketCode == FlowController.CaptureController.SubjectRecordController.CurrentSubject.TicketCode);
            if (foundSub != null)
            {
                foundSub.ImageCount = FlowController.CaptureController.SubjectRecordController.CurrentSubject.ImageList.Count;
                foundSub.Refresh();
            }
            // Re-reading FilteredSubjects reapplies the unphotographed filter. With the box
            // checked, a subject that has just been photographed therefore drops out of the list.
            SendPropertyChanged("FilteredSubjects");
        }

        /// <summary>
        /// Started through Task.Run, but all engine setup is moved onto the main dispatcher, so the
        /// engine is created and driven from that thread. It loads a free dictation grammar and,
        /// when subjects exist, the command grammar from SetVoiceGrammer. RecognizeMode.Multiple
        /// keeps recognising phrase after phrase until the engine is disposed.
        /// </summary>
        private void SpeachListener()
        {
            FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                // An existing engine is reused, but TurnOnVoice always disposes and nulls it
                // before starting this method, so normally a new one is created.
                if (recognizer == null)
                {
                    recognizer = new SpeechRecognitionEngine(new CultureInfo("en-US"));
                }
                recognizer.LoadGrammar(new DictationGrammar());
                recognizer.InitialSilenceTimeout = TimeSpan.FromSeconds(5);
                recognizer.SetInputToDefaultAudioDevice();
                recognizer.SpeechRecognized += recognizer_SpeechRecognized;
                recognizer.RecognizeAsync(RecognizeMode.Multiple);

                if ((AllSubjects != null) && (AllSubjects.Count > 0))
                {
                    SetVoiceGrammer();
                }
            }));
        }

        /// <summary>
        /// Raised by the engine, so every branch that touches the panel goes through
        /// MainDispatcher.Invoke. The help and reset checks come before the plain "Flow Search"
        /// check because those phrases also start with it. StartsWith here is case-sensitive, so
        /// the recognised text must begin with exactly that capitalisation.
        /// </summary>
        private void recognizer_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            string msg = e.Result.Text;
            if (msg.StartsWith("Flow Search Help"))
            {
                ShowHelp();
                return;
            }

            if (msg.StartsWith("Flow Search Reset"))
            {
                FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    Reset();
                }));
                return;
            }

            if (msg.StartsWith("Flow Search"))
            {
                // Example: "Flow Search Ann Lee" leaves "Ann Lee", which becomes the search text
                // "ann lee" and matches the combined first-and-last-name string in
                // searchForTextBG.
                string fName = msg.Replace("Flow Search", "").Trim();
                FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    string st = fName.ToLower();
                    // Null, not an empty string, so a later Refresh or sort change falls back to
                    // the text box search rather than to this spoken text.
                    LastGroupingClicked = null;
                    searchForText(st);
                }));
            }
        }

        private void ShowHelp()
        {
            // Invoke waits until the modal dialog closes, so the calling thread, which may be the
            // speech event thread, is held until then.
            FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                new Dialogs.FlowMessageBox("Audio Search Help", "\n\nWhen audio search is enabled, you can use the following voice commands:\n\nFlow Search... [last_name]\nFlow Search... [first_name]\nFlow Search [full_name]\nFlow Search Reset\nFlow Serch Help\n\nTo Enable Audio Search, click the OFF label (it will toggle to ON)\n\n")
                {
                    CancelButtonVisible = false
                }.ShowDialog();
            }));
        }

        /// <summary>
        /// Handles the KeyDown event of the txtAllSubjectsSearch control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void txtAllSubjectsSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key press, including keys that add no character, starts a deferred search.
            // Clearing LastGroupingClicked makes later refreshes repeat the text search instead of
            // a grouping search.
            string st = txtAllSubjectsSearch.Text.ToLower();
            LastGroupingClicked = "";
            searchForText(st);
        }


        /// <summary>
        /// Searches for text.
        /// </summary>
        /// <param name="searchText">The search text.</param>
        private void searchForText(string searchText)
        {
            // AllSubjects is never null, and reading it here builds the list on first use. Because
            // GetSubjectList itself calls searchForText(""), a first call starts two worker
            // threads. FlowController and CurrentFlowProject must be non-null below.
            if (AllSubjects == null)
            {
                return;
            }
            // Once lastKeyStroke is more than fifteen seconds old, the pending-thread count starts
            // again from zero before this call adds its own thread.
            if (lastKeyStroke < DateTime.Now.AddSeconds(-15))
            {
                threadCount = 0;
            }
            
            // Each text search starts again from the full list. Filters never build on the result
            // of a previous search.
            _filteredSubjects = AllSubjects;
            // Guarantees a SelectedItem for the ToString comparisons below.
            if (cmbgrouping.SelectedItem == null)
            {
                cmbgrouping.SelectedIndex = 0;
            }
            // Keeps the previous values when no case below matches, and gives searchForTextBG a
            // non-null list to filter when there were none.
            if (_filteredGrouping == null)
            {
                _filteredGrouping = new List<string>();
            }

            if ((cmbgrouping.SelectedItem.ToString() == "Teacher") && (FlowController.ProjectController.CurrentFlowProject.UniqueTeachers != null))
            {
                _filteredGrouping = FlowController.ProjectController.CurrentFlowProject.UniqueTeachers.ToList();
            }
            if ((cmbgrouping.SelectedItem.ToString() == "Grade") && (FlowController.ProjectController.CurrentFlowProject.UniqueGrades != null))
            {
                _filteredGrouping = FlowController.ProjectController.CurrentFlowProject.UniqueGrades.ToList();
            }
            if ((cmbgrouping.SelectedItem.ToString() == "Class") && (FlowController.ProjectController.CurrentFlowProject.UniqueClasses != null))
            {
                _filteredGrouping = FlowController.ProjectController.CurrentFlowProject.UniqueClasses.ToList();
            }
            if ((cmbgrouping.SelectedItem.ToString() == "Homeroom") && (FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms != null))
            {
                _filteredGrouping = FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms.ToList();
            }
            if ((cmbgrouping.SelectedItem.ToString() == "Home Room") && (FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms != null))
            {
                _filteredGrouping = FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms.ToList();
            }
            if ((cmbgrouping.SelectedItem.ToString() == "Coach") && (FlowController.ProjectController.CurrentFlowProject.UniqueCoaches != null))
            {
                _filteredGrouping = FlowController.ProjectController.CurrentFlowProject.UniqueCoaches.ToList();
            }
            if ((cmbgrouping.SelectedItem.ToString() == "Team") && (FlowController.ProjectController.CurrentFlowProject.UniqueTeams != null))
            {
                _filteredGrouping = FlowController.ProjectController.CurrentFlowProject.UniqueTeams.ToList();
            }

            // Control values are read here on the UI thread and handed to the worker, which does
            // not read the checkbox or combo box itself.
            bool unPhotographedOnly = (chkUnphotographedOnly.IsChecked ?? false) == true;
            int allSubjectSortIndex = cmbAllSubjectSort.SelectedIndex;

            threadCount++;
            Thread t = new Thread(() =>
            {
                // The one-second wait lets later keystrokes raise threadCount, so that earlier
                // threads see they are superseded and quit.
                Thread.Sleep(1000);

                // Only the five-day starting value of lastKeyStroke can be more than a second
                // ahead of the clock here.
                if (lastKeyStroke > DateTime.Now.AddSeconds(1))
                {
                    lastKeyStroke = DateTime.Now;
                    threadCount--;
                    return;
                }

                if (threadCount > 1)
                {
                    threadCount--;
                    return;
                }
                // Waits for any earlier worker that is still filtering. The flag is then set so
                // later workers wait in turn.
                while (searchInProgress)
                {
                    Thread.Sleep(200);
                }
                searchInProgress = true;
                searchForTextBG(searchText, unPhotographedOnly, allSubjectSortIndex);
                searchInProgress = false;
                threadCount--;
            });
            t.SetApartmentState(ApartmentState.MTA);
            t.Start();
        }

        /// <summary>
        /// Searches for text bg.
        /// </summary>
        /// <param name="searchText">The search text.</param>
        private void searchForTextBG(string searchText, bool unPhotographedOnly, int allSubjectSortIndex)
        {
            if (!String.IsNullOrEmpty(searchText))
            {
                _filteredSubjects = _filteredSubjects.Where(s => s.FirstName.ToLower().Contains(searchText) || s.LastName.ToLower().Contains(searchText) || s.TicketCode.ToLower().Contains(searchText)
                                                                || (s.FirstName.ToLower() + " " + s.LastName.ToLower()).Contains(searchText)).ToList();
                // Grouping values are narrowed by the same text, and null values are dropped
                // first.
                _filteredGrouping = _filteredGrouping.Where(s => ((s != null) && (s.ToLower().Contains(searchText)))).ToList();
            }
            if (unPhotographedOnly)
            {
                _filteredSubjects = _filteredSubjects.Where(s => s.ImageCount == 0).ToList();
            }
            // OrderBy is a stable sort, so sorting by first name before last name keeps first-name
            // order among equal last names. Example: with index 1, "Ann Smith" comes before "Zoe
            // Smith".
            _filteredSubjects = _filteredSubjects.OrderBy(s => s.FirstName).ToList();
            if (_filteredGrouping != null)
            {
                _filteredGrouping = _filteredGrouping.OrderBy(s => s).ToList();
            }
            if (allSubjectSortIndex == 1)
            {
                _filteredSubjects = _filteredSubjects.OrderBy(s => s.LastName).ToList();
            }
            else
            {
                _filteredSubjects = _filteredSubjects.OrderBy(s => s.FirstName).ToList();
            }

            // Property changes are raised from the worker thread. Layout and navigation go through
            // the main dispatcher.
            SendPropertyChanged("FilteredSubjects");
            SendPropertyChanged("FilteredGrouping");
            SendPropertyChanged("LastGroupingClicked");
            FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                lstFilteredSubs.UpdateLayout();
                // When exactly one subject is left, for example after typing a full ticket code,
                // the project jumps to it without a click.
                if (_filteredSubjects.Count == 1)
                {
                    GoToTicketCode(_filteredSubjects.FirstOrDefault().TicketCode);
                }
            }));
        }

        /// <summary>
        /// Handles the Click event of the Name control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Name_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the SubSearch row, and only its ticket code is
            // used.
            string st = (((Button)sender).DataContext as SubSearch).TicketCode;
            GoToTicketCode(st);
            // The hot folder is archived after navigating, and only when the dock panel's
            // auto-clear box is checked.
            if ((FlowController.CaptureController.CaptureDockPanel.chkAutoClearHotfolder.IsChecked ?? false) == true)
            {
                FlowController.CaptureController.ArchiveHotFolder();
            }
        }

        private void GoToTicketCode(string ticketCode)
        {
            // Moves the project to the subject with this ticket code. The selected-image document
            // is then brought forward if its checkbox is checked.
            FlowController.ProjectController.GotoTicketID(ticketCode);
            if ((chkShowSelectedImage.IsChecked ?? false) == true)
            {
                FlowController.CaptureController.CaptureDockPanel.SelectedImageDocumentContent.SetAsActive();
            }
        }

        /// <summary>
        /// Handles the Click event of the Teacher control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Teacher_Click(object sender, RoutedEventArgs e)
        {
            // The value is lowercased because searchForGrouping compares it against lowercased
            // subject fields. A button with no DataContext passes null, which selects subjects
            // whose value is blank.
            string st = null;
            if (((Button)sender).DataContext != null)
            {
                st = ((Button)sender).DataContext.ToString().ToLower();
            }
            searchForGrouping(st);
        }

        /// <summary>
        /// Searches for grouping.
        /// </summary>
        /// <param name="searchText">The search text.</param>
        private void searchForGrouping(string searchText)
        {
            _filteredSubjects = AllSubjects;

            if ((cmbgrouping.SelectedItem.ToString() == "Teacher") && (FlowController.ProjectController.CurrentFlowProject.UniqueTeachers != null))
            {
                if (searchText == null)
                {
                    _filteredSubjects = _filteredSubjects.Where(s => String.IsNullOrEmpty(s.Teacher.Trim())).ToList();
                }
                else
                {
                    _filteredSubjects = _filteredSubjects.Where(s => s.Teacher.ToLower().Contains(searchText)).ToList();
                }
            }

            if ((cmbgrouping.SelectedItem.ToString() == "Homeroom") && (FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms != null))
            {
                // The same Homeroom property is filtered once for each of the two field names the
                // project defines. When both are present it is filtered twice with the same test,
                // which gives the same result as once.
                if (FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDisplayName == "Homeroom"))
                {
                    if (searchText == null)
                    {
                        _filteredSubjects = _filteredSubjects.Where(s => String.IsNullOrEmpty(s.Homeroom.Trim())).ToList();
                    }
                    else
                    {
                        _filteredSubjects = _filteredSubjects.Where(s => s.Homeroom.ToLower().Contains(searchText)).ToList();
                    }
                }
                if (FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDisplayName == "Home Room"))
                {
                    if (searchText == null)
                    {
                        _filteredSubjects = _filteredSubjects.Where(s => String.IsNullOrEmpty(s.Homeroom.Trim())).ToList();
                    }
                    else
                    {
                        _filteredSubjects = _filteredSubjects.Where(s => s.Homeroom.ToLower().Contains(searchText)).ToList();
                    }
                }
            }

            if ((cmbgrouping.SelectedItem.ToString() == "Coach") && (FlowController.ProjectController.CurrentFlowProject.UniqueCoaches != null))
            {
                if (searchText == null)
                {
                    _filteredSubjects = _filteredSubjects.Where(s => String.IsNullOrEmpty(s.Coach.Trim())).ToList();
                }
                else
                {
                    _filteredSubjects = _filteredSubjects.Where(s => s.Coach.ToLower().Contains(searchText)).ToList();
                }
            }

            if ((cmbgrouping.SelectedItem.ToString() == "Class") && (FlowController.ProjectController.CurrentFlowProject.UniqueClasses != null))
            {
                if (searchText == null)
                {
                    _filteredSubjects = _filteredSubjects.Where(s => String.IsNullOrEmpty(s.Class.Trim())).ToList();
                }
                else
                {
                    _filteredSubjects = _filteredSubjects.Where(s => s.Class.ToLower().Contains(searchText)).ToList();
                }
            }

            if ((cmbgrouping.SelectedItem.ToString() == "Team") && (FlowController.ProjectController.CurrentFlowProject.UniqueTeams != null))
            {
                if (searchText == null)
                {
                    _filteredSubjects = _filteredSubjects.Where(s => String.IsNullOrEmpty(s.Team.Trim())).ToList();
                }
                else
                {
                    _filteredSubjects = _filteredSubjects.Where(s => s.Team.ToLower().Contains(searchText)).ToList();
                }
            }

            if ((cmbgrouping.SelectedItem.ToString() == "Grade") && (FlowController.ProjectController.CurrentFlowProject.UniqueGrades != null))
            {
                if (searchText == null)
                {
                    _filteredSubjects = _filteredSubjects.Where(s => String.IsNullOrEmpty(s.Grade.Trim())).ToList();
                }
                else
                {
                    _filteredSubjects = _filteredSubjects.Where(s => s.Grade.ToLower().Contains(searchText)).ToList();
                }
            }

            if ((chkUnphotographedOnly.IsChecked ?? false) == true)
            {
                _filteredSubjects = _filteredSubjects.Where(s => s.ImageCount == 0).ToList();
            }
            // Sort index 1 orders by last name. Any other index orders by first name, as in
            // searchForTextBG.
            if (cmbAllSubjectSort.SelectedIndex == 1)
            {
                _filteredSubjects = _filteredSubjects.OrderBy(s => s.LastName).ToList();
            }
            else
            {
                _filteredSubjects = _filteredSubjects.OrderBy(s => s.FirstName).ToList();
            }
            SendPropertyChanged("FilteredSubjects");
            txtAllSubjectsSearch.Focus();
            // Recorded after filtering, so Refresh, sort change and visibility change can repeat
            // this grouping search.
            LastGroupingClicked = searchText;
            SendPropertyChanged("LastGroupingClicked");
        }

        private void btnClearSearch_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        private void Reset()
        {
            // Clearing the cache first makes the searchForText("") below rebuild the subject list
            // from the project. Clearing the grouping cache makes FilteredGrouping reload the
            // values for the current grouping.
            _allSubjects = null;
            _filteredGrouping = null;
            LastGroupingClicked = "";
            txtAllSubjectsSearch.Text = "";
            searchForText("");
            txtAllSubjectsSearch.Focus();
            // The text is empty at this point, so the caret goes to position 0.
            txtAllSubjectsSearch.CaretIndex = txtAllSubjectsSearch.Text.Length;
        }

        /// <summary>
        /// Fills the list already stored in _allSubjects with one SubSearch per project subject.
        /// First and last names are read from their columns unconditionally. Each grouping column
        /// is read only when the project defines a field with that display name, and it is stored
        /// with a trailing space.
        /// </summary>
        private void GetSubjectList()
        {
            if (FlowController.ProjectController.CurrentFlowProject.SubjectList != null)
            {
                foreach (Subject s in FlowController.ProjectController.CurrentFlowProject.SubjectList)
                {
                    SubSearch sub = new SubSearch();
                    sub.FirstName = s.SubjectDataRow["First Name"].ToString();
                    sub.LastName = s.SubjectDataRow["Last Name"].ToString();
                    sub.TicketCode = s.TicketCode;
                    sub.Info = "";
                    // Example: Teacher "Lee", Grade "3" and ticket "T1" give Info "Lee 3 T1",
                    // Teacher "Lee " and Grade "3 ". Values join Info in the order Teacher, Coach,
                    // Homeroom, Home Room, Grade, Team, Class, then the ticket code.
                    if (FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDisplayName == "Teacher"))
                    {
                        sub.Info += s.SubjectDataRow["Teacher"].ToString() + " ";
                        sub.Teacher = s.SubjectDataRow["Teacher"].ToString() + " ";
                    }
                    if (FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDisplayName == "Coach"))
                    {
                        sub.Info += s.SubjectDataRow["Coach"].ToString() + " ";
                        sub.Coach = s.SubjectDataRow["Coach"].ToString() + " ";
                    }
                    if (FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDisplayName == "Homeroom"))
                    {
                        sub.Info += s.SubjectDataRow["Homeroom"].ToString() + " ";
                        sub.Homeroom = s.SubjectDataRow["Homeroom"].ToString() + " ";
                    }
                    // If both field names exist, Info holds both values and Homeroom ends up with
                    // the "Home Room" column's value.
                    if (FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDisplayName == "Home Room"))
                    {
                        sub.Info += s.SubjectDataRow["Home Room"].ToString() + " ";
                        sub.Homeroom = s.SubjectDataRow["Home Room"].ToString() + " ";
                    }
                    if (FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDisplayName == "Grade"))
                    {
                        sub.Info += s.SubjectDataRow["Grade"].ToString() + " ";
                        sub.Grade = s.SubjectDataRow["Grade"].ToString() + " ";
                    }
                    if (FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDisplayName == "Team"))
                    {
                        sub.Info += s.SubjectDataRow["Team"].ToString() + " ";
                        sub.Team = s.SubjectDataRow["Team"].ToString() + " ";
                    }
                    if (FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDisplayName == "Class"))
                    {
                        sub.Info += s.SubjectDataRow["Class"].ToString() + " ";
                        sub.Class = s.SubjectDataRow["Class"].ToString() + " ";
                    }

                    sub.Info += s.TicketCode + " ";

                    sub.Info = sub.Info.Trim();
                    sub.ImageCount = s.SubjectImages.Count;

                    _allSubjects.Add(sub);
                }
            }
            // Publishes the new list through an empty text search. TurnOnVoice then rebuilds the
            // speech grammar from the new names.
            searchForText("");
            TurnOnVoice();
        }

        private void TurnOffVoice()
        {
            // Does nothing when no engine exists. Unhooking before Dispose stops the handler from
            // running for this engine again.
            if (recognizer != null)
            {
                FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    recognizer.SpeechRecognized -= recognizer_SpeechRecognized;
                    recognizer.Dispose();
                    recognizer = null;
                }));
            }
        }

        /// <summary>
        /// The ON/OFF label's text is the only record of whether voice search is on. It is read
        /// through the dispatcher, which works from any thread. When the text is "OFF", an existing
        /// engine is left untouched. Otherwise the current engine is disposed and a fresh listener,
        /// with a grammar built from the current subjects, is started on a thread-pool task.
        /// </summary>
        private void TurnOnVoice()
        {
            bool isOff = false;
            FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                if (lblAudioSearchOnOff.Content.ToString() == "OFF")
                {
                    isOff = true;
                }
            }));
            if (isOff)
            {
                return;
            }
            if (recognizer != null)
            {
                FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    recognizer.SpeechRecognized -= recognizer_SpeechRecognized;
                    recognizer.Dispose();
                    recognizer = null;
                }));
            }
            Task.Run(SpeachListener);
        }

        /// <summary>
        /// Builds a grammar that accepts "Flow Search" followed by exactly one choice: Reset, Help,
        /// or any subject's first name, last name, full name or ticket code. Example: Ann Lee with
        /// ticket T1 adds "Ann", "Lee", "Ann Lee" and "T1". This grammar is loaded alongside the
        /// dictation grammar, and names shared by several subjects are added once per subject.
        /// </summary>
        private void SetVoiceGrammer()
        {
            List<string> list = new List<string>();
            list.Add("Reset");
            list.Add("Help");
            foreach (SubSearch sub in AllSubjects)
            {
                list.Add(sub.FirstName);
                list.Add(sub.LastName);
                list.Add(sub.FirstName + " " + sub.LastName);
                list.Add(sub.TicketCode);
            }
            GrammarBuilder gb = new GrammarBuilder("Flow Search");
            gb.Append(new Choices(list.ToArray()));

            Grammar g;
            g = new Grammar(gb);

            recognizer.LoadGrammar(g);
        }

        /// <summary>
        /// Handles the Click event of the Alpha control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Alpha_Click(object sender, RoutedEventArgs e)
        {
            LastGroupingClicked = "";
            // Example: with "jo" in the box, clicking B gives "job", and the whole text is
            // searched again.
            string alpha = ((Button)sender).DataContext.ToString().ToLower();
            txtAllSubjectsSearch.Text = txtAllSubjectsSearch.Text + alpha;

            searchForText(txtAllSubjectsSearch.Text);
            txtAllSubjectsSearch.Focus();

            // Placing the caret at the end lets typing continue after the added letter.
            txtAllSubjectsSearch.CaretIndex = txtAllSubjectsSearch.Text.Length;
        }

        private void chkUnphotographedOnly_Checked(object sender, RoutedEventArgs e)
        {
            // No new search is needed, because the FilteredSubjects getter applies this box on
            // every read.
            SendPropertyChanged("FilteredSubjects");
            txtAllSubjectsSearch.Focus();
        }

        private void _this_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On becoming visible, the last kind of search is repeated with the cached subject
            // list. The grouping search runs if a value is recorded, and otherwise the text search
            // with the box's current text.
            if (_this.IsVisible)
            {
                if (!String.IsNullOrEmpty(LastGroupingClicked))
                {
                    searchForGrouping(LastGroupingClicked);
                }
                else
                {
                    searchForText(txtAllSubjectsSearch.Text);
                }
                SendPropertyChanged("FilteredSubjects");
                txtAllSubjectsSearch.Focus();
            }
        }

        private void cmbgrouping_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null cache makes the next FilteredGrouping read load the values for the newly
            // selected grouping. The subject list is not searched again here.
            _filteredGrouping = null;
            SendPropertyChanged("FilteredGrouping");
        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the StackPanel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The label text is set to "ON" before TurnOnVoice is called, because TurnOnVoice
            // returns at once while the label still reads "OFF".
            if (lblAudioSearchOnOff.Content.ToString() == "OFF")
            {
                lblAudioSearchOnOff.Content = "ON";
                lblAudioSearchOnOff.Foreground = Brushes.Green;
                TurnOnVoice();
            }
            else
            {
                lblAudioSearchOnOff.Content = "OFF";
                lblAudioSearchOnOff.Foreground = Brushes.Red;
                TurnOffVoice();
            }

        }

        /// <summary>
        /// Handles the MouseUp event of the Label control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Label_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ShowHelp();
        }

        private void btnRefreshSearch_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Unlike Reset, this keeps the search text, the grouping values and LastGroupingClicked.
        /// It only drops the subject cache so the repeated search reads the project again.
        /// </summary>
        private void Refresh()
        {
            _allSubjects = null;
            if (!String.IsNullOrEmpty(LastGroupingClicked))
            {
                searchForGrouping(LastGroupingClicked);
            }
            else
            {
                searchForText(txtAllSubjectsSearch.Text);
            }
            txtAllSubjectsSearch.Focus();
        }

        /// <summary>
        /// Repeating the current search applies the new sort index. searchForText reads
        /// cmbAllSubjectSort.SelectedIndex on the UI thread, and searchForGrouping reads it
        /// directly.
        /// </summary>
        private void cmbAllSubjectSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!String.IsNullOrEmpty(LastGroupingClicked))
            {
                searchForGrouping(LastGroupingClicked);
            }
            else
            {
                searchForText(txtAllSubjectsSearch.Text);
            }
            txtAllSubjectsSearch.Focus();
        }
    }
}
