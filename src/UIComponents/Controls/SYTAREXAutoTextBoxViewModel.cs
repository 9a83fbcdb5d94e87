using MiteRix.Core.Domain;
using MiteRix.UIComponents.Utils.MVVM;
using System.Collections.ObjectModel;

namespace MiteRix.UIComponents.Controls
{
    /// <summary>
    /// One suggestion row: Title is what the list shows, and Data carries whatever object the
    /// searcher attaches.
    /// </summary>
    public class AutoTextBoxItemViewModel : BaseMVVM
    {
        private string? _id;
        public string? Id
        {
            get => _id;
            set
            {
                _id = value;
                SetProperty(ref _id, value);
            }
        }

        private string? _title;
        public string? Title
        {
            get => _title;
            set
            {
                _title = value;
                SetProperty(ref _title, value);
            }
        }

        public object? Data { get; set; }
    }

    /// <summary>
    /// Every change to SelectedText reruns the searcher and rebuilds Items, and that rebuild also
    /// nulls SelectedItem and SavedSelectedItem.
    /// </summary>
    public class SYTAREXAutoTextBoxViewModel : BaseMVVM
    {
        private bool _userJustSelected = false;
        public bool UserJustSelected
        {
            get => _userJustSelected;
            set
            {
                _userJustSelected = value;
                SetProperty(ref _userJustSelected, value);
            }
        }

        private bool _isEditing = false;
        /// <summary>
        /// Set by the text box focus handlers. Each set, true or false, resets SelectedText to the
        /// picked item, if any, unless a list click is in progress.
        /// </summary>
        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                _isEditing = value;
                SetProperty(ref _isEditing, value);

                // The rebuild has already nulled SelectedItem, so the pick is read from
                // SavedSelectedItem, and kept again after the rebuild that SelectedText makes.
                // Text typed after the pick has cleared it, and stays as typed.
                var picked = SavedSelectedItem;
                if (!UserJustSelected && picked != null)
                {
                    // this is needed so that if the user selects from the list
                    // but doesn't hit <Return> yet the SelectedText is updated
                    // as soon as the user starts editing again.
                    // This only works because the ListBox is getting the selection
                    // before the Textbox gets the LostFocus. If you change that behaviour
                    // this will break BAD!
                    SelectedText = picked.Title ?? "";
                    SavedSelectedItem = picked;
                }

            }
        }

        private bool _isEmpty;
        public bool IsEmpty
        {
            get => _isEmpty;
            set
            {
                _isEmpty = value;
                SetProperty(ref _isEmpty, value);
            }
        }

        private bool _isSelected = false;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                SetProperty(ref _isSelected, value);
            }
        }

        private string _emptyText;
        public string EmptyText
        {
            get => _emptyText;
            set
            {
                _emptyText = value;
                SetProperty(ref _emptyText, value);
            }
        }

        private string _selectedText;
        public string SelectedText
        {
            get => _selectedText;
            set
            {
                _selectedText = value;
                SetProperty(ref _selectedText, value);
                // Typing filters the list because of this call, and the rebuild drops the current
                // selection.
                BuildItems(searchTerm: _selectedText);
            }
        }

        private ObservableCollection<AutoTextBoxItemViewModel> _items;
        public ObservableCollection<AutoTextBoxItemViewModel> Items
        {
            get => _items;
            set
            {
                _items = value;
                SetProperty(ref _items, value);
            }
        }

        private AutoTextBoxItemViewModel? _selectedItem;
        public AutoTextBoxItemViewModel? SelectedItem {
            get => _selectedItem;
            set {
                _selectedItem = value;
                SetProperty(ref _selectedItem, value);
                // A null selection, such as the one BuildItems makes, leaves SelectedText as
                // typed.
                if (value != null)
                {
                    // Setting SelectedText rebuilds Items and nulls SavedSelectedItem, so the pick
                    // is saved only after this line to survive the rebuild.
                    SelectedText = value.Title ?? string.Empty;
                    SavedSelectedItem = value;
                }

                // Ends the list-click window opened in the view's PreviewMouseDown handler.
                UserJustSelected = false;
            }
        }

        private AutoTextBoxItemViewModel? _savedSelectedItem;
        public AutoTextBoxItemViewModel? SavedSelectedItem {
            get => _savedSelectedItem;
            set {
                _savedSelectedItem = value;
                SetProperty(ref _savedSelectedItem, value);
            }
        }


        public SYTAREXAutoTextBoxViewModel()
        {
        }

        /// <summary>
        /// searcher gets the current text, null on the first build, and returns the rows to show.
        /// </summary>
        public SYTAREXAutoTextBoxViewModel(
	        Func<string, IList<AutoTextBoxItemViewModel>> searcher,
            string emptyText
        )
        {
            EmptyText = emptyText;
            _searcher = searcher;
            // The first build uses a null search term; the SelectedText assignment below rebuilds
            // again with "".
            BuildItems();
            SelectedText = "";            
            IsEditing = false;
            UserJustSelected = false;
        }

        private Func<string,IList<AutoTextBoxItemViewModel>> _searcher;
        private void BuildItems(string? searchTerm = null)
        {
	        // The existing collection is cleared and refilled rather than replaced, so the ListBox
	        // stays bound to the same instance.
	        Items ??= new ObservableCollection<AutoTextBoxItemViewModel>();
	        Items.Clear();
	        SelectedItem = null;
	        SavedSelectedItem = null;

            foreach (var item in _searcher(searchTerm))
            {
                Items.Add(item);
            }
        }
    }
}
