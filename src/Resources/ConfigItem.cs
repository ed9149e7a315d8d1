namespace medicine.Resources
{
    /// <summary>
    /// Values follow declaration order; inserting a member shifts every later number.
    /// </summary>
    public enum ConfigItem
    {
        GetItemPrice,
        GetShowRepresents,
        GetCopyright,
        GetConnect,
        GetBackupConnect,
        GetTokenEinvoice,
        ShowSLConTrongKho,

        /// <summary>
        /// tài khoản siêu người quản lỹ
        /// </summary>
        SupperAdminAccount,
        GetContractOnly,
        GetRequestTender
    }
}
