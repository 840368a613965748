/*
 * Puts a button strip in front of a collection view and drives an edit-state machine. Button
 * clicks assign EditState. Its setter switches between the enter-edit and exit-edit button groups,
 * enables or disables the strip, and then raises EditStateChanged with the old and new states.
 * Hosts react to that event to actually add, save, delete or cancel. Moving from Add or Edit
 * straight to View is turned into Cancel. SetSourceCollection binds a collection and starts in
 * View. ResetEditState applies a state and raises the event even when the state is unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Flow.Schema.LinqModel.DataContext;




namespace Flow.Controls.View.RecordDisplay {
    /// <summary>
    /// Interaction logic for CollectionEditButtonStrip.xaml
    /// </summary>
    public partial class CollectionEditButtonStrip : UserControl {
        /// <summary>
        /// The empty default handlers let both events be raised without a null check.
        /// </summary>
        public event EventHandler<EditStateChangedEventArgs> EditStateChanged = (e, g) => { };
        public event EventHandler<SearchInvokedEventArgs> SearchInvoked = (e, g) => { };



        /// <summary>
        /// The setter logic below runs only when the CLR property is assigned in code. Bindings,
        /// styles and XAML attributes call SetValue directly and skip it.
        /// </summary>
        protected static DependencyProperty IsEditingDisabledProperty = DependencyProperty.Register("IsEditingDisabled", 
                                                                                                    typeof(bool), 
                                                                                                    typeof(CollectionEditButtonStrip));
        public bool IsEditingDisabled { 
            get {
                return (bool) GetValue(IsEditingDisabledProperty);
            }
            set {
                SetValue(IsEditingDisabledProperty, value);
                if (value) { 
                    EnterEditStateButtonVisibility = Visibility.Collapsed;
                } else { 
                    EnterEditStateButtonVisibility = Visibility.Visible;
                }

                // If the strip is in Add or Edit, this becomes Cancel. If it is already in View,
                // nothing happens and no event is raised.
                this.EditState = EditState.View;
            }
        }

        /// <summary>
        /// Both flags default to true. Nothing in this class changes them.
        /// </summary>
        protected static DependencyProperty IsSaveEnabledProperty = DependencyProperty.Register("IsSaveEnabled",
                                                                                                typeof(bool),
                                                                                                typeof(CollectionEditButtonStrip),
                                                                                                new PropertyMetadata(true)
                                                                                              );

        public bool IsSaveEnabled {
            get {
                return (bool)GetValue(IsSaveEnabledProperty);
            }
            set {
                SetValue(IsSaveEnabledProperty, value);
            }
        }


        protected static DependencyProperty IsDeleteEnabledProperty = DependencyProperty.Register("IsDeleteEnabled",
                                                                                                typeof(bool),
                                                                                                typeof(CollectionEditButtonStrip),
                                                                                                new PropertyMetadata(true)
                                                                                              );

        public bool IsDeleteEnabled {
            get {
                return (bool)GetValue(IsDeleteEnabledProperty);
            }
            set {
                SetValue(IsDeleteEnabledProperty, value);
            }
        }


        /// <summary>
        /// The visibility properties have no default metadata, so they start at Visibility's zero
        /// value, Visible. Both button groups are therefore visible until the first state that sets
        /// them.
        /// </summary>
        protected static DependencyProperty EnterEditStateButtonVisibilityProperty = DependencyProperty.Register("EnterEditStateButtonVisibility",
                                                                                                typeof(Visibility),
                                                                                                typeof(CollectionEditButtonStrip)
                                                                                              );

        public Visibility EnterEditStateButtonVisibility {
            get {
                return (Visibility)GetValue(EnterEditStateButtonVisibilityProperty);
            }
            set {
                SetValue(EnterEditStateButtonVisibilityProperty, value);
            }
        }


        protected static DependencyProperty ExitEditStateButtonVisibilityProperty = DependencyProperty.Register("ExitEditStateButtonVisibility",
                                                                                                typeof(Visibility),
                                                                                                typeof(CollectionEditButtonStrip)
                                                                                              );

        public Visibility ExitEditStateButtonVisibility {
            get {
                return (Visibility)GetValue(ExitEditStateButtonVisibilityProperty);
            }
            set {
                SetValue(ExitEditStateButtonVisibilityProperty, value);
            }
        }


        protected static DependencyProperty AddItemButtonVisibilityProperty = DependencyProperty.Register("AddItemButtonVisibility",
                                                                                                typeof(Visibility),
                                                                                                typeof(CollectionEditButtonStrip)
                                                                                              );

        public Visibility AddItemButtonVisibility {
            get {
                return (Visibility)GetValue(AddItemButtonVisibilityProperty);
            }
            set {
                SetValue(AddItemButtonVisibilityProperty, value);
            }
        }


        protected static DependencyProperty EditItemButtonVisibilityProperty = DependencyProperty.Register("EditItemButtonVisibility",
                                                                                                typeof(Visibility),
                                                                                                typeof(CollectionEditButtonStrip)
                                                                                              );

        public Visibility EditItemButtonVisibility {
            get {
                return (Visibility)GetValue(EditItemButtonVisibilityProperty);
            }
            set {
                SetValue(EditItemButtonVisibilityProperty, value);
            }
        }








        private bool _deletionInvoked = false;



        private INavigable _sourceCollection = null;



        /// <summary>
        /// Starting at Unknown means the first assignment of any other state passes the change
        /// check and raises EditStateChanged.
        /// </summary>
        private EditState _editState = EditState.Unknown;
        public EditState EditState {
            get { return _editState; }
            set {
                // Assigning the current state again changes nothing and raises no event.
                if (_editState != value) {
                    // The previous state is kept for the View branch and for the event arguments.
                    EditState temp = _editState;

                    // Save, Cancel and Unknown match no case. They change no visibility or
                    // enablement; only the stored state and the event change, so the exit group
                    // stays visible after Save or Cancel until something sets View.
                    switch (value) {
                        case EditState.ReadOnly: { 
                            this.IsEnabled = true;//disabling results in poor display in read only mode I.E. Black looks grey and grey looks dark blue
                    
                            break;
                        }
                        case EditState.View: {
                            // Example: in Edit, setting View makes a nested call that sets Cancel.
                            // That call stores Cancel and raises Edit→Cancel. The return then
                            // skips the outer store, so the state ends at Cancel, not View.
                            if (temp == EditState.Add || temp == EditState.Edit) { 
                                EditState = EditState.Cancel;
                                return;
                            } else { 
                                if (IsEditingDisabled) { 
                                    EnterEditStateButtonVisibility = Visibility.Collapsed;
                                } else { 
                                    EnterEditStateButtonVisibility = Visibility.Visible;
                                }
                                ExitEditStateButtonVisibility = Visibility.Collapsed;
                                this.IsEnabled = true;
                            }						
                            break;
                        }
                        case EditState.Delete: {
                            // Delete disables the whole strip. It stays disabled until View, Add,
                            // Edit or ReadOnly turns it back on.
                            this.IsEnabled = false;
                            break;
                        }
                        case EditState.Add:
                        case EditState.Edit: {
                            EnterEditStateButtonVisibility = Visibility.Collapsed;
                            ExitEditStateButtonVisibility = Visibility.Visible;
                            this.IsEnabled = true;
                            break;
                        }
                    }

                    // The new state is stored before the event, so handlers reading EditState see
                    // it. A handler that assigns EditState starts a nested change.
                    _editState = value;
                    EditStateChanged(this, new EditStateChangedEventArgs(temp, _editState));
                }
            }
        }



        public CollectionEditButtonStrip() {
            this.InitializeComponent();
        }



        /// <summary>
        /// Clearing to Unknown first makes the setter treat editState as a change, so the event
        /// always fires. It also skips the Add/Edit→Cancel reroute: resetting to View from Edit
        /// applies View directly.
        /// </summary>
        public void ResetEditState(EditState editState) { 
            _editState = EditState.Unknown;
            this.EditState = editState;
        }



        private void AddItemButton_Click(object sender, RoutedEventArgs e) {
		    this.EditState = EditState.Add;
	    }



        private void EditItemButton_Click(object sender, RoutedEventArgs e) {
		    this.EditState = EditState.Edit;
	    }



        private void SaveItemButton_Click(object sender, RoutedEventArgs e) {
            // Moving focus to the save button makes any input that held focus lose it before Save
            // is raised. A TextBox binding with the default LostFocus trigger pushes its text to
            // the source at that moment.
            Keyboard.Focus(sender as IInputElement);
		    this.EditState = EditState.Save;
	    }



        private void DeleteItemButton_Click(object sender, RoutedEventArgs e) {
            this.EditState = EditState.Delete;
        }



        private void CancelItemButton_Click(object sender, RoutedEventArgs e) {
            this.EditState = EditState.Cancel;
        }



        public void SetSourceCollection<T>(FlowObservableCollection<T> source)
            where T : class, INotifyPropertyChanged, INotifyPropertyChanging, new() { 

            // DataContext is assigned even when source is null, which clears what the strip's
            // bindings read.
            this.DataContext = source;

            if (source != null) {
                _sourceCollection = source;
                // If the strip was in Add or Edit, this ends in Cancel rather than View, as the
                // setter reroutes it.
                this.EditState = EditState.View;
            } else {
                _sourceCollection = null;

                // Unknown matches no case, so the button visibilities stay as the previous state
                // left them.
                this.EditState = EditState.Unknown;
            }
        }
    }
}
