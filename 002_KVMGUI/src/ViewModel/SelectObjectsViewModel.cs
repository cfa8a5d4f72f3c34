/*
 * Drives a generic selection dialog. The caller gives the texts to the constructor, hands in the
 * candidates through SetAllObjects, and the view binds to Objects and fills SelectedObjects. When
 * search is enabled, each SearchText assignment or SearchCommand execution reruns PerformSearch.
 * PerformSearch narrows the candidates with the caller's predicate and announces a change of
 * Objects. The base class holds the search state and the command, which need no knowledge of the
 * item type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.CommandWpf;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// Base class for a SelectObjectsView which only keeps track of what is shown but not what is selected
    /// </summary>
    internal class SelectObjectsViewModelBase : KvmViewModelBase
    {
        protected string _windowTitle;
        public override string VmName => _windowTitle;
        public IList<DataGridTextColumn> DataGridColumnDefinitions { get; set; }
        public bool AllowMultiselection { get; set; }
        public string HeaderInfoText { get; protected set; }
        public string SubmitButtonText { get; protected set; }

        public bool SearchEnabled { get; set; }
        public string SearchPropertyDisplayName { get; set; }

        private string _searchtext;

        public string SearchText
        {
            get { return _searchtext; }
            set
            {
                // The text is stored before refiltering so PerformSearch reads the new value;
                // every assignment refilters, not only the command.
                Set(ref _searchtext, value);
                PerformSearch();
            }
        }

        public bool AutoCloseWindowOnSubmit { get; protected set; }


        /// <summary>
        /// Assigned only when the derived constructor runs with search enabled; otherwise
        /// SearchCommand stays null.
        /// </summary>
        protected ICommand _searchCommand;
        public ICommand SearchCommand => _searchCommand;

        protected class SearchObjectsCommand : ICommand
        {
            private readonly SelectObjectsViewModelBase _viewModel;

            public SearchObjectsCommand(SelectObjectsViewModelBase viewModel)
            {
                this._viewModel = viewModel;
            }

            /// <summary>
            /// The event below drops its handlers, so a bound control is never told to re-query
            /// this when SearchEnabled changes.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                return _viewModel.SearchEnabled;
            }

            event EventHandler ICommand.CanExecuteChanged
            {
                add { }
                remove { }
            }


            public void Execute(object parameter)
            {
                _viewModel.PerformSearch();
            }
        }

        /// <summary>
        /// Does nothing here; the generic subclass overrides it with the filtering.
        /// </summary>
        protected virtual void PerformSearch()
        {            
        }
    }

    /// <summary>
    /// A ViewModel for a select objects View.
    /// </summary>
    /// <typeparam name="T">The object type to select</typeparam>
    internal class SelectObjectsViewModel<T> : SelectObjectsViewModelBase
    {
        private IEnumerable<T> _allobjects;


        /// <summary>
        /// Called with an item and the current text; PerformSearch invokes it without a null check
        /// whenever SearchText is non-empty.
        /// </summary>
        public Func<T,string, bool> SearchFilterExpression { get; set; }
        /// <summary>
        /// The objects which can be selected 
        /// </summary>
        private IEnumerable<T> AllObjects
        {
            get { return _allobjects; }
            set { Set(ref _allobjects, value);}
        }


        private IEnumerable<T> _filteredobjects;
        /// <summary>
        /// The objects which can be selected 
        /// </summary>
        private IEnumerable<T> FilteredObjects
        {
            get { return _filteredobjects; }
            set { Set(ref _filteredobjects, value); }
        }

        /// <summary>
        /// The objects which can be selected 
        /// </summary>
        public IEnumerable<T> Objects
        {
            get
            {
                // With search enabled, the filtered set is shown even for empty text, where
                // PerformSearch makes it the same sequence as AllObjects.
                return SearchEnabled ? FilteredObjects : AllObjects;
            }
        }
      
        /// <summary>
        /// The selected objects, can be added to
        /// </summary>
        public IList<T> SelectedObjects => _selectedObjects;
        private readonly IList<T> _selectedObjects;


        public SelectObjectsViewModel(string windowTitle, string headerInfoText, string submitButtonText, bool allowMultiselection = true, bool searchEnabled = false, string searchPropertyDisplayName = null, Func<T, string, bool> searchFilterExpression = null)
        {
            // Created once and never replaced, so the view and the caller share this one selection
            // list.
            _selectedObjects = new List<T>();

            _windowTitle = windowTitle;
            HeaderInfoText = headerInfoText;
            SubmitButtonText = submitButtonText;
            AutoCloseWindowOnSubmit = true;
            AllowMultiselection = allowMultiselection;
            SearchEnabled = searchEnabled;

            if (SearchEnabled)
            {
                SearchPropertyDisplayName = searchPropertyDisplayName;
                SearchFilterExpression = searchFilterExpression;
                _searchCommand = new SearchObjectsCommand(this);
                // AllObjects is still null at this point, so FilteredObjects starts as null.
                PerformSearch();
            }
        }
       


        /// <summary>
        /// Example: three objects and a predicate that matches one of them for "ab" give Objects
        /// one item, and clearing the text restores all three. The result is copied to a list so
        /// the predicate does not rerun on each enumeration, and a null AllObjects gives null.
        /// Objects is announced by hand because it has no setter.
        /// </summary>
        protected override void PerformSearch()
        {
            if (!String.IsNullOrEmpty(SearchText))
                FilteredObjects = AllObjects?.Where(obj => SearchFilterExpression(obj, SearchText)).ToList();
            else
                FilteredObjects = AllObjects;

            RaisePropertyChanged("Objects");
        }

       

        internal void SetAllObjects(IEnumerable<T> allObjects)
        {
            // The setter announces only AllObjects, so PerformSearch is needed to rebuild
            // FilteredObjects and refresh Objects.
            AllObjects = allObjects;
            PerformSearch();
        }
    }
}
