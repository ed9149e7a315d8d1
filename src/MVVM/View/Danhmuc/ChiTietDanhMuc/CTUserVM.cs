/*
 * View model for a dialog that adds a doctor user. The constructor loads every group and either
 * starts a new user flagged as a doctor with type 4 or wraps the given user. It then selects a
 * group, and the group setter copies that group's id and name onto the user. The add command
 * passes the user to tb_user.insertDocter and closes the window given to the constructor.
 */
using medicine.DataContext;
using medicine.MVVM.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace medicine.MVVM.View.Danhmuc.ChiTietDanhMuc
{
    public class CTUserVM:ModelBase
    {
        IEnumerable<tb_group> _groups;
        public IEnumerable<tb_group> groups {
            get { return _groups; }
            set {
                SetProperty(ref _groups, value, "groups");
            }
        }
        tb_group _group;
        public tb_group group {
            get { return _group; }
            // Only a non-null group is copied onto user, so user must already be set when a group
            // is chosen; the constructor assigns user before group for this reason.
            set {
                SetProperty(ref _group, value, "group");
                if(value!=null)
                {
                    user.usergroupid = value.groupid;
                    user.usergroup = value.groupname;
                }
            }
        }
        tb_user _user;
        public tb_user user
        {
            get { return _user; }
            set {
                SetProperty(ref _user, value, "user");
            }
        }
        Window WD;
        public ICommand CommandAddDocter
        {
            get => new RelayCommand((ob) => {
                tb_user.insertDocter(user);
                WD.Close();
            }, (arg) => true);
        }


        public CTUserVM(Window _wd,tb_user _u=null)
        {
            WD = _wd;
            groups = tb_group.GetGroups();
            if (_u == null) 
            {
                user = new tb_user() { userisdocter=true,usertypeid=4};
                // LINQ First throws InvalidOperationException if GetGroups returned no groups.
                group = groups.First();
            }
            else
            {
                user = _u;
                // Throws InvalidOperationException when no loaded group has the user's
                // usergroupid.
                group = groups.First(x => x.groupid == _u.usergroupid);
            }
        }
    }
}
