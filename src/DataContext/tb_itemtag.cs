/*
 * Maps a tag row (id, date, text, colour, an integer check value) and provides static reads and
 * inserts plus the filter interface used by list search. getAllTags returns every tag ordered by
 * id; insertTag writes a new tag and returns the stored row, including the values the database
 * fills in. filter matches typed text against the id or the tag text, and enter accepts only an
 * exact id.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;

namespace medicine.DataContext
{
    public class tb_itemtag : INotifyPropertyChanged, filter
    {

        private Guid _itemtagid;

        public Guid itemtagid
        {
            get { return _itemtagid; }
            set
            {
                _itemtagid = value;
                OnPropertyChanged("itemtagid");
            }
        }
        private DateTime _itemtagdate;

        public DateTime itemtagdate
        {
            get { return _itemtagdate; }
            set
            {
                _itemtagdate = value;
                OnPropertyChanged("itemtagdate");
            }
        }
        private string _itemtagvalue;

        public string itemtagvalue
        {
            get { return _itemtagvalue; }
            set
            {
                _itemtagvalue = value;
                OnPropertyChanged("itemtagvalue");
            }
        }
        private string _itemtagcolor;

        public string itemtagcolor
        {
            get { return _itemtagcolor; }
            set
            {
                _itemtagcolor = value;
                OnPropertyChanged("itemtagcolor");
            }
        }
        private int _itemtagcheck;

        public int itemtagcheck
        {
            get { return _itemtagcheck; }
            set
            {
                _itemtagcheck = value;
                OnPropertyChanged("itemtagcheck");
            }
        }

        #region "Thuộc tính"
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        /// <summary>
        /// Lấy toàn bộ các tag
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<tb_itemtag> getAllTags()
        {
            string sql = @"SELECT *  FROM tb_itemtag ORDER BY itemtagid;";
            using (var connection = dcCore.Connect())
            {
                // Dapper buffers by default, so the tags are read before the connection is
                // disposed.
                return connection.Query<tb_itemtag>(sql);
            }
        }

        /// <summary>
        /// Thêm tag
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public static tb_itemtag insertTag(tb_itemtag tag)
        {
            // Only value, colour and check are supplied; itemtagid and itemtagdate are left to the
            // database and come back through RETURNING *, so the returned object, not the
            // argument, carries the new id.
            string sql = @"INSERT INTO public.tb_itemtag(itemtagvalue, itemtagcolor, itemtagcheck) 
VALUES (@itemtagvalue, @itemtagcolor, @itemtagcheck) RETURNING *;";
            using (var connection = dcCore.Connect())
            {
                // QuerySingleOrDefault throws if more than one row comes back and returns null if
                // none does; a single-row INSERT returns one.
                return connection.QuerySingleOrDefault<tb_itemtag>(sql, tag);
            }

        }

        public bool filter(string input)
        {
            if (hotro.contans(itemtagid.ToString(), input, false))
                return true;
            if (hotro.contans(itemtagvalue, input, false))
                return true;
            return false;
        }

        public bool enter(string input)
        {
            // Guid.ToString gives lowercase hex, so lowering the input lets an uppercase id match;
            // a null input never matches because the id string is never null.
            if (itemtagid.ToString().ToLower() == input?.ToLower())
                return true;
            return false;
        }

        public override string ToString()
        {
            return itemtagvalue;
        }
    }
}
