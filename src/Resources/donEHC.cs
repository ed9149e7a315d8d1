using System;

namespace medicine.Resources
{
    /// <summary>
    /// One medicine line of a prescription from the prescription service (duoc/v2/thuoc), read by
    /// System.Text.Json under these exact names.
    /// </summary>
    public class donEHC
    {
        public string cchn { get; set; }
        public string departmentname { get; set; }
        public int khoachucnangid { get; set; }
        public string nhanviencode { get; set; }
        public string nhanvienname { get; set; }
        public string patientaddress { get; set; }
        public string patientcode { get; set; }
        public string patientname { get; set; }
        public int patientrecordid { get; set; }
        public string servicecode { get; set; }
        public string servicename { get; set; }
        public Guid serviceid { get; set; }
        public string serviceunit { get; set; }
        public string thuoc_huongdansudung { get; set; }
        public double thuoc_soluong { get; set; }
        public int userid_bacsi { get; set; }
    }
}
