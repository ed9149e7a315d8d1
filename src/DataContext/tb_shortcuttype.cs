/*
 * Holds one row of tb_shortcuttype, an id and a name, as a bindable object whose setters raise
 * PropertyChanged. A static insert adds the row through dcCore.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace medicine.DataContext
{
    public class tb_shortcuttype : INotifyPropertyChanged
    {
        private int _shortcuttypeid;
        private string _shortcuttypename;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            OnPropertyChanged(name);
        }

        public int shortcuttypeid { get => _shortcuttypeid; set => SetProperty(ref _shortcuttypeid, value); }
        public string shortcuttypename { get => _shortcuttypename; set => SetProperty(ref _shortcuttypename, value); }

        public static void insert(tb_shortcuttype ip)
        {
            // The caller supplies shortcuttypeid here; the database is not asked to assign it.
            string sql = @"INSERT INTO tb_shortcuttype(shortcuttypeid, shortcuttypename) " +
               @" VALUES(@shortcuttypeid, @shortcuttypename);";
            // The bool returned by dcCore.Execute is discarded, so the caller cannot tell whether
            // the insert succeeded.
            dcCore.Execute(sql, ip);
        }
    }
}
