/*
 * User account model for bound UI and for the filter contract, with static helpers for doctors,
 * login and copying users between databases. getDocters, login and insertDocter go through dcCore
 * and its retrying connections. insertwithmuti and updatewithmuti open their own unpooled
 * connection from the Application.Current.Properties settings. getfrom99 reads users from a fixed
 * source server and feeds each one to insertwithmuti in parallel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Dapper;

using Npgsql;

namespace medicine.DataContext
{
    
    public class tb_user : INotifyPropertyChanged, filter
    {
        public event PropertyChangedEventHandler PropertyChanged;
    
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        
        private Guid _userid;
        public Guid userid {get{return _userid;} set{ _userid = value; OnPropertyChanged("userid"); }}
        
        private string _usercode;
        public string usercode {get{return _usercode;} set{ _usercode = value; OnPropertyChanged("usercode"); }}
        
        private string _userpassword;
        public string userpassword {get{return _userpassword;} set{ _userpassword = value; OnPropertyChanged("userpassword"); }}
        
        private int _usertypeid;
        public int usertypeid {get{return _usertypeid;} set{ _usertypeid = value; OnPropertyChanged("usertypeid"); }}
        
        private bool _userisdocter;
        public bool userisdocter {get{return _userisdocter;} set{ _userisdocter = value; OnPropertyChanged("userisdocter"); }}
        
        private string _username;
        public string username {get{return _username;} set{ _username = value; OnPropertyChanged("username"); }}
        
        private string _usercode2;
        public string usercode2 {get{return _usercode2;} set{ _usercode2 = value; OnPropertyChanged("usercode2"); }}
        
        private int _user2id;
        public int user2id {get{return _user2id;} set{ _user2id = value; OnPropertyChanged("user2id"); }}
        
        private string _usergroup;
        public string usergroup {get{return _usergroup;} set{ _usergroup = value; OnPropertyChanged("usergroup"); }}
        
        private Guid _usergroupid;
        public Guid usergroupid {get{return _usergroupid;} set{ _usergroupid = value; OnPropertyChanged("usergroupid"); }}
        
        private string _userphonenumber;
        public string userphonenumber {get{return _userphonenumber;} set{ _userphonenumber = value; OnPropertyChanged("userphonenumber"); }}
        
        /// <summary>
        /// Returns doctors ordered by userid, or an empty list when there are none or the query
        /// fails.
        /// </summary>
        public static List<tb_user> getDocters(){
            string sql = "SELECT * FROM tb_user WHERE userisdocter ORDER BY userid;";
            IEnumerable<tb_user> taptin;
            if (dcCore.query<tb_user>(sql,  out taptin)){
                if(taptin.Any()) return taptin.ToList();
            }
            return new List<tb_user>();
        }
        
        /// <summary>
        /// Looks the account up by usercode only, passing the whole user object as parameters, then
        /// compares the password in memory with exact, case-sensitive equality. It returns the
        /// stored row on a match. It returns null when the code is unknown, the password differs or
        /// the query fails.
        /// </summary>
        public static tb_user login(tb_user user){
            string sql = "SELECT * FROM tb_user WHERE usercode = @usercode;";
            IEnumerable<tb_user> taptin;
            if (dcCore.query<tb_user>(sql,  out taptin, user)){
                if(taptin.Any()){
                    if(user.userpassword == taptin.First().userpassword){
                        return taptin.First();
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// RETURNING * hands back the inserted row, so userid, which the insert does not supply,
        /// comes back from the database. userpassword is not part of this insert. The method
        /// returns null if no row comes back or the query fails.
        /// </summary>
        public static tb_user insertDocter(tb_user doc){
            string sql = "INSERT INTO tb_user(usercode, usertypeid, userisdocter, username, usercode2, user2id, usergroup, usergroupid, userphonenumber)"+
                            " VALUES(@usercode, @usertypeid, @userisdocter, @username, @usercode2, @user2id, @usergroup, @usergroupid, @userphonenumber) "+
                            " RETURNING *;";
            IEnumerable<tb_user> taptin;
            if (dcCore.query<tb_user>(sql,  out taptin, doc)){
                if(taptin.Any()) return taptin.First();
            }
            return null;
        }
    
        /// <summary>
        /// Reads every user with userid above 1 from the fixed source database and inserts each one
        /// into the configured database. Parallel.ForEach runs the inserts concurrently, each on
        /// its own connection, and an exception in any of them surfaces as an AggregateException.
        /// </summary>
        public static void getfrom99()
        {
            using (var Connect = new NpgsqlConnection("Host=192.168.0.99;Port=5432;Database=banthuoc;User Id=postgres;Password=<password>;Pooling=false"))
            {
                IEnumerable<tb_user> users = Connect.Query<tb_user>("select * from tb_user where userid > 1;");
                Parallel.ForEach(users, item =>
                {
                    insertwithmuti(item);
                });
            }
        }

        /// <summary>
        /// Unlike insertDocter, this also copies userpassword, and it leaves userid out of the
        /// insert. It returns the affected row count, which is 1 on success.
        /// </summary>
        public static int insertwithmuti(tb_user doc)
        {
            using (var Connect = new NpgsqlConnection($"Host={Application.Current.Properties["Host"]};Port={Application.Current.Properties["Port"]};Database={Application.Current.Properties["Database"]};User Id={Application.Current.Properties["UserId"]};Password={Application.Current.Properties["Password"]};Pooling=false"))
            {
                string sql = "INSERT INTO tb_user(usercode, usertypeid, userpassword, userisdocter, username, usercode2, user2id, usergroup, usergroupid, userphonenumber)" +
                            " VALUES(@usercode, @usertypeid, @userpassword, @userisdocter, @username, @usercode2, @user2id, @usergroup, @usergroupid, @userphonenumber);";
                return Connect.Execute(sql, doc);
            }
        }
        /// <summary>
        /// Overwrites every column except userid on the row matching doc.userid, and returns 0 when
        /// no such row exists.
        /// </summary>
        public static int updatewithmuti(tb_user doc)
        {
            using (var Connect = new NpgsqlConnection($"Host={Application.Current.Properties["Host"]};Port={Application.Current.Properties["Port"]};Database={Application.Current.Properties["Database"]};User Id={Application.Current.Properties["UserId"]};Password={Application.Current.Properties["Password"]};Pooling=false"))
            {
                string sql = "UPDATE tb_user SET " +
                    "usercode = @usercode, " +
                    "userpassword = @userpassword, " +
                    "usertypeid = @usertypeid, " +
                    "userisdocter = @userisdocter, " +
                    "username = @username, " +
                    "usercode2 = @usercode2, " +
                    "user2id = @user2id, " +
                    "usergroup = @usergroup, " +
                    "usergroupid = @usergroupid, " +
                    "userphonenumber = @userphonenumber " +
                    "WHERE userid = @userid;";
                return Connect.Execute(sql, doc);
            }
        }

        /// <summary>
        /// Passes when hotro.contans matches input against username or, failing that, against
        /// usercode.
        /// </summary>
        public bool filter(string input)
        {
            if (hotro.contans(username, input)) return true;
            else if (hotro.contans(usercode, input)) return true;
            else return false;
        }

        /// <summary>
        /// Exact case-insensitive match on usercode or on the text form of userid. Because of the
        /// null-conditional calls, a null usercode against a null input counts as equal and returns
        /// true.
        /// </summary>
        public bool enter(string input)
        {
            if (usercode?.ToLower() == input?.ToLower()) return true;
            else if (userid.ToString().ToLower() == input?.ToLower()) return true;
            else return false;
        }

        /// <summary>
        /// Returns username as the display text, which is null when it is unset.
        /// </summary>
        public override string ToString()
        {
            return username;
        }
    }
}
