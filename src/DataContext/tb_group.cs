/*
 * Represents a medicine group with id, name and code, and lets it take part in list search through
 * the filter interface: filter matches typed text against code or name, enter picks an exact entry
 * by code or id, and ToString shows the name. GetGroups loads every group ordered by id through
 * dcCore.query.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace medicine.DataContext
{
    public class tb_group : INotifyPropertyChanged, filter
    {

        private Guid _groupid;

        public Guid groupid
        {
            get { return _groupid; }
            set
            {
                _groupid = value;
                OnPropertyChanged("groupid");
            }
        }
        private string _groupname;

        public string groupname
        {
            get { return _groupname; }
            set
            {
                _groupname = value;
                OnPropertyChanged("groupname");
            }
        }

        private string _groupcode;

        public string groupcode
        {
            get { return _groupcode; }
            set
            {
                _groupcode = value;
                OnPropertyChanged("groupcode");
            }
        }

        //Lấy nhóm thuốc
        public static IEnumerable<tb_group> GetGroups()
        {
            string sql = @"SELECT * FROM tb_group ORDER BY groupid;";
            dcCore.query<tb_group>(sql, out IEnumerable<tb_group> item);
            return item;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public bool filter(string input)
        {
            if (hotro.contans(groupcode, input, false))
                return true;
            if (hotro.contans(groupname, input, false))
                return true;
            return false;
        }

        /// <summary>
        /// Code matching ignores case by lowering both sides; when both code and input are null the
        /// comparison is true. Otherwise the input is tried as a Guid, so entering a group's id
        /// also selects it.
        /// </summary>
        public bool enter(string input)
        {
            if (groupcode?.ToLower() == input?.ToLower())
                return true;
            else
            if (Guid.TryParse(input, out Guid id))
            {
                if (id == groupid) return true;
            }
            return false;
        }

        /// <summary>
        /// Lists and combo boxes that show the object directly display the group name.
        /// </summary>
        public override string ToString()
        {
            return groupname;
        }
    }
}
