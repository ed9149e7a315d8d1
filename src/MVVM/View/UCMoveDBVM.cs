/*
 * Shows a chosen set of key-to-value mappings as editable text and loads the edited text back into
 * that mapping. Setting StringSelect to a type name writes the matching dictionary into richTB,
 * one "key value" line per entry. CommandNhapFromText then parses richTB line by line into a fresh
 * dictionary and puts it in place of the selected one. The two members share StringSelect and
 * richTB, so the expected order is: select a type, edit the text, then run the command. Eleven
 * type names load int keys with Guid values, and Prescription and Prescriptiondetal load int keys
 * with int values.
 */
using medicine.MVVM.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace medicine.MVVM.View
{
    public partial class UCMoveDBVM : ModelBase
    {
        private string[] _StringArray;
        public string[] StringArray
        {
            get => _StringArray;
            set
            {
                SetProperty(ref _StringArray, value);
            }
        }

        

        private string _richTB;
        /// <summary>
        /// Text for the selected type, written by StringSelect's setter and read back by
        /// CommandNhapFromText. Its layout must stay "key", one space, "value" per line, because
        /// the loader splits each line on a single space character.
        /// </summary>
        public string richTB
        {
            get => _richTB;
            set
            {
                SetProperty(ref _richTB, value);
            }
        }



        private string _ConnectStringFrom;

        public string ConnectStringFrom
        {
            get => _ConnectStringFrom;
            set
            {
                SetProperty(ref _ConnectStringFrom, value);
            }
        }

        private string _ConnectStringTo;

        public string ConnectStringTo
        {
            get => _ConnectStringTo;
            set
            {
                SetProperty(ref _ConnectStringTo, value);
            }
        }

        private string _StringSelect;

        /// <summary>
        /// The selected type name. Setting it rebuilds richTB from that type's dictionary, and the
        /// command's can-execute check reads it.
        /// </summary>
        public string StringSelect
        {
            get => _StringSelect;
            set
            {
                // The value is stored before the switch. A name that matches no case is still
                // kept, leaves richTB as it was, and still enables the command, since the
                // can-execute check only tests for blank text.
                SetProperty(ref _StringSelect, value);
                // A null selection skips the switch entirely, so richTB keeps whatever text it
                // last held.
                if (value != null)
                {
                    // Matching is exact and case-sensitive. "item" or "Item " matches no case and
                    // changes nothing.
                    switch (value)
                    {
                        case "Item":
                            {
                                string result = "";
                                // Entries come out in the dictionary's enumeration order, not
                                // sorted by key. An empty dictionary gives an empty string.
                                foreach (var kvp in dicItem)
                                {
                                    // A Guid's default text is its 36-character hyphenated form
                                    // with no spaces. Key 3 therefore gives "3 " followed by that
                                    // form and a CRLF, which splits back into exactly two parts.
                                    result += $"{kvp.Key} {kvp.Value}\r\n";
                                }
                                // Selecting a type always overwrites richTB. Text typed for the
                                // previous type but not yet loaded by the command is discarded at
                                // this point.
                                richTB = result;
                                break;
                            }
                        case "User":
                            {
                                string result = "";
                                foreach (var kvp in dicUser)
                                {
                                    result += $"{kvp.Key} {kvp.Value}\r\n";
                                }
                                richTB = result;
                                break;
                            }
                        case "Agentgroup":
                            {
                                string result = "";
                                foreach (var kvp in dicAgentgroup)
                                {
                                    result += $"{kvp.Key} {kvp.Value}\r\n";
                                }
                                richTB = result;
                                break;
                            }
                        case "Supplier":
                            {
                                string result = "";
                                foreach (var kvp in dicSupplier)
                                {
                                    result += $"{kvp.Key} {kvp.Value}\r\n";
                                }
                                richTB = result;
                                break;
                            }
                        case "Warehouse":
                            {
                                string result = "";
                                foreach (var kvp in dicWarehouse)
                                {
                                    result += $"{kvp.Key} {kvp.Value}\r\n";
                                }
                                richTB = result;
                                break;
                            }
                        case "Storedetal":
                            {
                                string result = "";
                                foreach (var kvp in dicStoredetal)
                                {
                                    result += $"{kvp.Key} {kvp.Value}\r\n";
                                }
                                richTB = result;
                                break;
                            }
                        case "Contract":
                            {
                                string result = "";
                                foreach (var kvp in dicContract)
                                {
                                    result += $"{kvp.Key} {kvp.Value}\r\n";
                                }
                                richTB = result;
                                break;
                            }
                        case "Contractdata":
                            {
                                string result = "";
                                foreach (var kvp in dicContractdata)
                                {
                                    result += $"{kvp.Key} {kvp.Value}\r\n";
                                }
                                richTB = result;
                                break;
                            }
                        case "Tender":
                            {
                                string result = "";
                                foreach (var kvp in dicTender)
                                {
                                    result += $"{kvp.Key} {kvp.Value}\r\n";
                                }
                                richTB = result;
                                break;
                            }
                        case "Bill":
                            {
                                // These four cases build the text with StringBuilder instead of
                                // string concatenation. AppendLine ends each line with
                                // Environment.NewLine. The loader's ReadLine accepts CRLF, LF or
                                // CR alike, so both styles read back the same way.
                                var result = new StringBuilder();
                                foreach (var kvp in dicBill)
                                {
                                    result.AppendLine($"{kvp.Key} {kvp.Value}");
                                }
                                richTB = result.ToString();
                                break;
                            }
                        case "Billdetal":
                            {
                                var result = new StringBuilder();
                                foreach (var kvp in dicBilldetal)
                                {
                                    result.AppendLine($"{kvp.Key} {kvp.Value}");
                                }
                                richTB = result.ToString();
                                break;
                            }
                        case "Prescription":
                            {
                                // With int values, {5→12, 8→3} becomes the lines "5 12" and "8 3".
                                // The command's int-to-int branch parses these back to the same
                                // pairs.
                                var result = new StringBuilder();
                                foreach (var kvp in dicPrescription)
                                {
                                    result.AppendLine($"{kvp.Key} {kvp.Value}");
                                }
                                richTB = result.ToString();
                                break;
                            }
                        case "Prescriptiondetal":
                            {
                                var result = new StringBuilder();
                                foreach (var kvp in dicPrescriptiondetal)
                                {
                                    result.AppendLine($"{kvp.Key} {kvp.Value}");
                                }
                                richTB = result.ToString();
                                break;
                            }




                    }

                }

            }



        }


        /// <summary>
        /// Each read of this property builds a new RelayCommand. The second lambda is the
        /// can-execute predicate, and the first is the action, which ignores its argument.
        /// </summary>
        public ICommand CommandNhapFromText
        {
            get
            {
                return new RelayCommand(obj =>
                {
                    // Every type of StringArray can be loaded back. A line that does not parse
                    // shows its error, and the selected dictionary keeps its previous mapping.
                    try
                    {
                    // When StringSelect matches no case, nothing is parsed or assigned and no
                    // message appears.
                    switch (StringSelect)
                    {
                        case "Item":
                            {
                                // The lines are parsed into a new dictionary, which replaces
                                // dicItem only once every line has parsed. If a line throws
                                // partway through, dicItem keeps its previous mapping.
                                var dic = new Dictionary<int, Guid>();
                                // If richTB is null, the StringReader constructor throws
                                // ArgumentNullException, before dicItem is touched.
                                var txt = richTB;
                                using (var reader = new StringReader(txt))
                                {
                                    string line;
                                    // ReadLine ends a line at CR, LF or CRLF and returns null
                                    // after the last line. Text written by the setter therefore
                                    // reads back entry by entry.
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        // Blank and whitespace-only lines add no entry. The
                                        // trailing line break after the setter's last entry, or
                                        // empty lines typed between entries, are harmless.
                                        if (string.IsNullOrWhiteSpace(line)) continue;

                                        // The split is on one space character only. "5  12"
                                        // becomes ["5", "", "12"], and parsing the empty second
                                        // part fails. " 5 12" fails on its empty first part.
                                        // Anything after the second part is ignored, so "5 12 x"
                                        // still loads 5→12.
                                        var parts = line.Split(' ');
                                        // int.Parse throws FormatException on non-numeric text and
                                        // OverflowException outside the Int32 range. Guid.Parse
                                        // throws FormatException on a malformed or missing Guid,
                                        // and IndexOutOfRangeException is thrown when the line has
                                        // no space. A repeated key makes Add throw
                                        // ArgumentException. These are caught after the switch.
                                        dic.Add(int.Parse(parts[0]), Guid.Parse(parts[1]));
                                    }
                                }
                                // The old mapping is replaced, not merged. A key that was present
                                // before but is missing from the text no longer exists after this.
                                dicItem = dic;
                                // The confirmation is shown only after the assignment, so it
                                // appears only when every line parsed and the new mapping is in
                                // place.
                                MessageBox.Show("Xong");

                                break;
                            }
                        case "User":
                            {
                                // Same parsing rules as the Item branch. On a failure, the
                                // dictionary keeps its previous mapping.
                                var dic = new Dictionary<int, Guid>();
                                var txt = richTB;
                                using (var reader = new StringReader(txt))
                                {
                                    string line;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        if (string.IsNullOrWhiteSpace(line)) continue;

                                        var parts = line.Split(' ');
                                        // Lines with a Guid value are read the same way as in the
                                        // Item case. For example, "4 " followed by a hyphenated
                                        // Guid loads key 4.
                                        dic.Add(int.Parse(parts[0]), Guid.Parse(parts[1]));
                                    }
                                }
                                // As with Item, the old mapping is dropped completely, so the text
                                // must list every entry that should remain.
                                dicUser = dic;
                                MessageBox.Show("Xong");
                            }
                            // The break sits just after the block rather than inside it. Control
                            // still leaves the switch once the case finishes.
                            break;
                        case "Agentgroup":
                            {
                                // Same parsing rules as the Item branch. On a failure, the
                                // dictionary keeps its previous mapping.
                                var dic = new Dictionary<int, Guid>();
                                var txt = richTB;
                                using (var reader = new StringReader(txt))
                                {
                                    string line;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        if (string.IsNullOrWhiteSpace(line)) continue;

                                        var parts = line.Split(' ');
                                        dic.Add(int.Parse(parts[0]), Guid.Parse(parts[1]));
                                    }
                                }
                                dicAgentgroup = dic;
                                MessageBox.Show("Xong");
                            }
                            break;
                        case "Supplier":
                            {
                                // Same parsing rules as the Item branch. On a failure, the
                                // dictionary keeps its previous mapping.
                                var dic = new Dictionary<int, Guid>();
                                var txt = richTB;
                                using (var reader = new StringReader(txt))
                                {
                                    string line;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        if (string.IsNullOrWhiteSpace(line)) continue;

                                        var parts = line.Split(' ');
                                        dic.Add(int.Parse(parts[0]), Guid.Parse(parts[1]));
                                    }
                                }
                                // As above, a line with three or more space-separated parts keeps
                                // only its first two.
                                dicSupplier = dic;
                                MessageBox.Show("Xong");

                            }
                            break;
                        case "Warehouse":
                            {
                                // Same parsing rules as the Item branch. On a failure, the
                                // dictionary keeps its previous mapping.
                                var dic = new Dictionary<int, Guid>();
                                var txt = richTB;
                                using (var reader = new StringReader(txt))
                                {
                                    string line;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        if (string.IsNullOrWhiteSpace(line)) continue;

                                        var parts = line.Split(' ');
                                        dic.Add(int.Parse(parts[0]), Guid.Parse(parts[1]));
                                    }
                                }
                                dicWarehouse = dic;
                                MessageBox.Show("Xong");

                            }
                            break;
                        case "Storedetal":
                            {
                                // Same parsing rules as the Item branch. On a failure, the
                                // dictionary keeps its previous mapping.
                                var dic = new Dictionary<int, Guid>();
                                var txt = richTB;
                                using (var reader = new StringReader(txt))
                                {
                                    string line;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        if (string.IsNullOrWhiteSpace(line)) continue;

                                        var parts = line.Split(' ');
                                        dic.Add(int.Parse(parts[0]), Guid.Parse(parts[1]));
                                    }
                                }
                                dicStoredetal = dic;
                                MessageBox.Show("Xong");

                            }
                            break;
                        case "Contract":
                            {
                                // Same parsing rules as the Item branch. On a failure, the
                                // dictionary keeps its previous mapping.
                                var dic = new Dictionary<int, Guid>();
                                var txt = richTB;
                                using (var reader = new StringReader(txt))
                                {
                                    string line;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        if (string.IsNullOrWhiteSpace(line)) continue;

                                        var parts = line.Split(' ');
                                        dic.Add(int.Parse(parts[0]), Guid.Parse(parts[1]));
                                    }
                                }
                                dicContract = dic;
                                MessageBox.Show("Xong");

                            }
                            break;
                        case "Contractdata":
                            {
                                // Same parsing rules as the Item branch. On a failure, the
                                // dictionary keeps its previous mapping.
                                var dic = new Dictionary<int, Guid>();
                                var txt = richTB;
                                using (var reader = new StringReader(txt))
                                {
                                    string line;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        if (string.IsNullOrWhiteSpace(line)) continue;

                                        var parts = line.Split(' ');
                                        dic.Add(int.Parse(parts[0]), Guid.Parse(parts[1]));
                                    }
                                }
                                dicContractdata = dic;
                                MessageBox.Show("Xong");

                            }
                            break;
                        case "Tender":
                            {
                                // Same parsing rules as the Item branch. On a failure, the
                                // dictionary keeps its previous mapping.
                                var dic = new Dictionary<int, Guid>();
                                var txt = richTB;
                                using (var reader = new StringReader(txt))
                                {
                                    string line;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        if (string.IsNullOrWhiteSpace(line)) continue;

                                        var parts = line.Split(' ');
                                        dic.Add(int.Parse(parts[0]), Guid.Parse(parts[1]));
                                    }
                                }
                                dicTender = dic;
                                MessageBox.Show("Xong");

                            }
                            break;
                        case "Bill":
                            {
                                // Same parsing rules as the Item branch. On a failure, the
                                // dictionary keeps its previous mapping.
                                var dic = new Dictionary<int, Guid>();
                                var txt = richTB;
                                using (var reader = new StringReader(txt))
                                {
                                    string line;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        if (string.IsNullOrWhiteSpace(line)) continue;

                                        var parts = line.Split(' ');
                                        dic.Add(int.Parse(parts[0]), Guid.Parse(parts[1]));
                                    }
                                }
                                // Bill and Billdetal text written through StringBuilder loads here
                                // the same way as the concatenated text of the other types.
                                dicBill = dic;
                                MessageBox.Show("Xong");

                            }
                            break;
                        case "Billdetal":
                            {
                                // Same parsing rules as the Item branch. On a failure, the
                                // dictionary keeps its previous mapping.
                                var dic = new Dictionary<int, Guid>();
                                var txt = richTB;
                                using (var reader = new StringReader(txt))
                                {
                                    string line;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        if (string.IsNullOrWhiteSpace(line)) continue;

                                        var parts = line.Split(' ');
                                        dic.Add(int.Parse(parts[0]), Guid.Parse(parts[1]));
                                    }
                                }
                                dicBilldetal = dic;
                                MessageBox.Show("Xong");

                            }
                            break;
                        // The two labels share one block, because both types hold int-to-int
                        // mappings and differ only in which dictionary receives the result.
                        case "Prescription":
                        case "Prescriptiondetal":
                            {
                                // Same parsing rules as the Item branch, with an int on both sides.
                                var dic = new Dictionary<int, int>();
                                // richTB is passed directly instead of through a local copy. A
                                // null value still throws ArgumentNullException here, before
                                // either dictionary is touched.
                                using (var reader = new StringReader(richTB))
                                {
                                    string line;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        if (string.IsNullOrWhiteSpace(line)) continue;

                                        var parts = line.Split(' ');
                                        // Both sides go through int.Parse. "5 12" loads key 5 with
                                        // value 12, while a Guid in the second part throws
                                        // FormatException.
                                        dic.Add(int.Parse(parts[0]), int.Parse(parts[1]));
                                    }
                                }
                                // StringSelect still holds one of the two names that led into this
                                // block, so it decides which dictionary receives the parsed
                                // result.
                                if (StringSelect == "Prescription") dicPrescription = dic; else dicPrescriptiondetal = dic;
                                MessageBox.Show("Xong");
                            }
                            break;
                    }
                    }
                    catch (Exception ex)
                    {
                        // Every exception type lands here, including ArgumentNullException for a
                        // null richTB and the parse and duplicate-key errors. Only the message
                        // text is shown, and no exception leaves the command.
                        MessageBox.Show(ex.Message);
                    }
                }, (obj) => !String.IsNullOrWhiteSpace(StringSelect));
            }
        }
       






    }
}
