/*
 * A shortcut row with change notification on each of its five properties, so bound controls update
 * when a value is set. The static insert method writes a new row through dcCore.Execute, using
 * this object's properties as the named SQL parameters.
 */
using Dapper;
using System.ComponentModel;
using System.Runtime.CompilerServices;

public class tb_shortcut : INotifyPropertyChanged
        {
            private int _shortcutid;
            private string _shortcutcode;
            private string _shortcutvalue;
            private int _shortcuttype;
            private bool _shortcutenable;


            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged([CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            public int shortcutid
            {
                get => _shortcutid;
                set {
                    _shortcutid = value;
                    OnPropertyChanged();
                }
            }

            // Property string
            public string shortcutcode
            {
                get => _shortcutcode;
                set {
                    _shortcutcode = value;
                    OnPropertyChanged();
                }
            }


            public string shortcutvalue
            {
                get => _shortcutvalue;
                set {
                    _shortcutvalue = value;
                    OnPropertyChanged();
                }
            }

            public int shortcuttype
            {
                get => _shortcuttype;
                set {
                    _shortcuttype = value;
                    OnPropertyChanged();
                }
            }

            // Property bool
            public bool shortcutenable
            {
                get => _shortcutenable;
                set {
                    _shortcutenable = value;
                    OnPropertyChanged();
                }
            }

            public static void getfrom99() { }

            public static void inserrt(tb_shortcut sc) {
                var sql = @"INSERT INTO tb_shortcut(shortcutcode, shortcutvalue, shortcuttype) 
 VALUES(@shortcutcode, @shortcutvalue, @shortcuttype);";
                // The parameters are filled from sc's properties of the same names. Only code,
                // value and type are inserted; shortcutid and shortcutenable are not part of the
                // statement.
                medicine.DataContext.dcCore.Execute(sql, sc);
            }
        }
