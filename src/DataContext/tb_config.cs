/*
 * Maps rows of tb_config, a table of named settings with text, integer and binary value columns,
 * for binding. getConfigs reads the whole table from PostgreSQL through Npgsql and Dapper rather
 * than dcCore. It builds its connection from settings held in the WPF
 * Application.Current.Properties, so those must be set before it runs.
 */
using Dapper;
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace medicine.DataContext
{
    public class tb_config : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private Guid _configid;

        public Guid configid
        {
            get { return _configid; }
            set
            {
                _configid = value;
                OnPropertyChanged(nameof(configid));
            }
        }

        private string _configname;

        public string configname
        {
            get { return _configname; }
            set
            {
                _configname = value;
                OnPropertyChanged(nameof(configname));
            }
        }

        private int _configgroupid;

        public int configgroupid
        {
            get { return _configgroupid; }
            set
            {
                _configgroupid = value;
                OnPropertyChanged(nameof(configgroupid));
            }
        }

        private string _configcode;

        public string configcode
        {
            get { return _configcode; }
            set
            {
                _configcode = value;
                OnPropertyChanged(nameof(configcode));
            }
        }

        private string _confignote;

        public string confignote
        {
            get { return _confignote; }
            set
            {
                _confignote = value;
                OnPropertyChanged(nameof(confignote));
            }
        }

        private int _configtypeid;

        public int configtypeid
        {
            get { return _configtypeid; }
            set
            {
                _configtypeid = value;
                OnPropertyChanged(nameof(configtypeid));
            }
        }

        private string _configvaluetext;

        public string configvaluetext
        {
            get { return _configvaluetext; }
            set
            {
                _configvaluetext = value;
                OnPropertyChanged(nameof(configvaluetext));
            }
        }

        private int _configvaluenumber;

        public int configvaluenumber
        {
            get { return _configvaluenumber; }
            set
            {
                _configvaluenumber = value;
                OnPropertyChanged(nameof(configvaluenumber));
            }
        }

        private byte[] _configvaluedata;

        public byte[] configvaluedata
        {
            get { return _configvaluedata; }
            set
            {
                _configvaluedata = value;
                OnPropertyChanged(nameof(configvaluedata));
            }
        }

        private int _configindex;

        public int configindex
        {
            get { return _configindex; }
            set
            {
                _configindex = value;
                OnPropertyChanged(nameof(configindex));
            }
        }

        /// <summary>
        /// Opens a connection with pooling off, so the physical connection closes when disposed.
        /// Dapper's Query buffers rows by default, so all rows are read before the using block
        /// disposes the connection. Results come in configid order.
        /// </summary>
        public static IEnumerable<tb_config> getConfigs()
        {
            // Properties returns null for a missing key, and string.Format writes null as an empty
            // string, so an absent setting becomes an empty value in the connection string rather
            // than an error here.
            var props = Application.Current.Properties;
            using (var c = new NpgsqlConnection(string.Format("Host={0};Port={1};Database={2};User Id={3};Password={4};Pooling=false",
                props["Host"], props["Port"], props["Database"], props["UserId"], props["Password"])))
            {
                return c.Query<tb_config>("SELECT * FROM tb_config ORDER BY configid ASC ");
            }
        }
    }
}
