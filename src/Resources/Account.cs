using System;
using medicine.DataContext;

namespace medicine.Resources
{
    /// <summary>
    /// The logged-in user, set by the login window; accountid stays empty until a login succeeds.
    /// </summary>
    public static class Account
    {
        public static Guid accountid;
        public static string accountName;
        public static string accountCode;
        public static int accounttype;
        public static int applicationType;
        public static string warehousename;

        public static void setAccount(tb_user user)
        {
            accountid = user.userid;
            accountName = user.username;
            accountCode = user.usercode;
            accounttype = user.usertypeid;
        }
    }
}
