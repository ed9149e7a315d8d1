namespace medicine.MVVM.Model
{
    /// <summary>
    /// Shared search settings of the sale view; ucbanthuoc.xaml binds its search bar to searchLocked.
    /// </summary>
    public class SearchPreferences : ModelBase
    {
        public static SearchPreferences INSTANCE { get; } = new SearchPreferences();

        private bool _searchLocked = true;
        public bool searchLocked { get => _searchLocked; set => SetProperty(ref _searchLocked, value); }
    }
}
