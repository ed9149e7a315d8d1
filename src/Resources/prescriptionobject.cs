/*
 * Two plain data classes: a prescription with its doctor, department, room and patient fields,
 * holding its medicine lines as a list of prescriptionmedicine, each giving an item's id, code,
 * name, unit, quantity and usage text.
 */
using System.Collections.Generic;

namespace medicine.Resources
{
    /// <summary>
    /// A prescription from the prescription service (donthuoc), read by System.Text.Json under
    /// these exact names.
    /// </summary>
    public class prescriptionobject
    {
        public string doctordepartmentname { get; set; }
        public int doctorroomid { get; set; }
        public string doctorcode { get; set; }
        public string doctorname { get; set; }
        public int doctorid { get; set; }
        public string patientaddress { get; set; }
        public int patientcode { get; set; }
        public string patientname { get; set; }
        /// <summary>
        /// No initializer sets this list, so it stays null when the JSON has no medicines member.
        /// </summary>
        public List<prescriptionmedicine> medicines { get; set; }
    }

    public class prescriptionmedicine
    {
        public string pd_itemid { get; set; }
        public string pd_itemcode { get; set; }
        public string pd_itemname { get; set; }
        public string pd_itemunit { get; set; }
        public double pd_itemquatity { get; set; }
        public string usermanual { get; set; }
    }
}
