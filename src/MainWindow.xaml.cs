/*
 * Runs the whole start-up sequence before the main window shows. It checks the version passed on
 * the command line, reads and repacks config.txt, and opens the PostgreSQL connection. It then
 * asks the user to log in and pick a warehouse, and sets the application type from a stored config
 * value. Every failed step shows a message and shuts the application down. Only at the end is a
 * WindowVM made the DataContext and the XAML loaded. The click handlers open modal dialogs and,
 * for the bills dialog, flip the focus flag on the current tab.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using medicine.DataContext;
using medicine.Dialog;
using medicine.MVVM;
using medicine.MVVM.View;
using medicine.Resources;
using Npgsql;

namespace medicine
{
    public partial class MainWindow : Window
    {
        private WindowVM vm;

        public MainWindow(string[] args)
        {
            // WindowVM builds its title from this entry, so it has to be added before the view
            // model is created.
            Application.Current.Properties.Add("Version", "20260510.21.15");

            var arguments = new Dictionary<string, string>();
            foreach (string item in args)
            {
                // Only arguments with exactly one '=' are kept, and leading dashes are stripped
                // from the key, so "--Version=x" is stored under "Version".
                var parts = item.Split('=');
                if (parts.Length == 2)
                {
                    arguments[parts[0].TrimStart('-')] = parts[1];
                }
            }

            if (arguments.ContainsKey("Version"))
            {
                // The passed version must match the hard-coded one exactly, as a string compare.
                // Any difference stops start-up.
                if (arguments["Version"] != Application.Current.Properties["Version"].ToString())
                {
                    MessageBox.Show("Cần cập nhật!!!");
                    Application.Current.Shutdown();
                    return;
                }
            }
            else
            {
                MessageBox.Show("Cần chạy cập nhật!!!");
                // A missing version argument always shows the message, but start-up only continues
                // when a debugger is attached.
                if (!System.Diagnostics.Debugger.IsAttached) { Application.Current.Shutdown(); return; }
            }

            foreach (var screen in WpfScreen.AllScreens())
            {
                if (screen.IsPrimary)
                {
                    // Centres a 1366 by 760 window on the primary screen's working area. For a
                    // 1920 by 1040 area: Left = (1920 - 1366) / 2 = 277 and Top = (1040 - 760) / 2
                    // = 140.
                    this.Left = (screen.WorkingArea.Width - 1366d) / 2d;
                    this.Top = (screen.WorkingArea.Height - 760d) / 2d;
                    break;
                }
            }

            if (!File.Exists("config.txt"))
            {
                MessageBox.Show("config file corrupted");
                Application.Current.Shutdown();
                return;
            }

            string configText = File.ReadAllText("config.txt");
            ApplicationConfigs appConfig = null;
            // The loop always makes two passes. Pass 0 tries the text as plain JSON and, on
            // success, rewrites the file LZMA-compressed. If pass 0 fails, the text is
            // decompressed and pass 1 parses that. A failure on pass 1 ends the application. After
            // a pass-0 success, pass 1 parses the same text again and writes nothing.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                try
                {
                    appConfig = JsonSerializer.Deserialize<ApplicationConfigs>(configText);
                    // This rewrite means a plain JSON config is read once and the file then holds
                    // the compressed form on every later start.
                    if (attempt == 0) File.WriteAllText("config.txt", CompressString.LZMACompress(configText));
                }
                catch
                {
                    if (attempt == 0)
                    {
                        configText = CompressString.LZMADecompress(configText);
                    }
                    else
                    {
                        MessageBox.Show("config file corrupted");
                        Application.Current.Shutdown();
                        return;
                    }
                }
            }

            Application.Current.Properties.Add("Host", appConfig.Host);
            Application.Current.Properties.Add("Port", appConfig.Port);
            Application.Current.Properties.Add("Database", appConfig.Database);
            Application.Current.Properties.Add("UserId", appConfig.UserId);
            Application.Current.Properties.Add("Password", appConfig.Password);
            Application.Current.Properties.Add("ApiHost", appConfig.ApiHost);
            // The e-invoice host is overridden only when the config gives a non-empty value.
            if (!string.IsNullOrEmpty(appConfig.EinvoiceHost)) einvoice.host = appConfig.EinvoiceHost;

            var props = Application.Current.Properties;
            // Two connection strings are built from the same settings: the stored string turns
            // pooling off, while the connection opened below uses the provider's default pooling.
            dcCore.connectString = string.Format("Host={0};Port={1};Database={2};User Id={3};Password={4};Pooling=false",
                props["Host"], props["Port"], props["Database"], props["UserId"], props["Password"]);
            dcCore.connectDB = new NpgsqlConnection(string.Format("Host={0};Port={1};Database={2};User Id={3};Password={4};",
                props["Host"], props["Port"], props["Database"], props["UserId"], props["Password"]));
            try
            {
                dcCore.connectDB.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Application.Current.Shutdown();
                return;
            }

            // The login dialog is shown only when no account is set yet. The check after it shuts
            // down if the login still left the id empty.
            if (Account.accountid == Guid.Empty)
            {
                var login = new WindowLogin();
                login.ShowDialog();
            }

            if (Account.accountid == Guid.Empty)
            {
                Application.Current.Shutdown();
            }
            else
            {
                Guid whid = Guid.Empty;
                // The warehouse picker lists warehouses whose userids array is empty or NULL,
                // since "= '{}' IS NOT FALSE" holds for both, plus those that include the
                // logged-in account. Rows are keyed by warehouseid.
                PersonsViewModel Vmsupplier = new PersonsViewModel(new ColumnDescriptor[]
                {
                    new ColumnDescriptor { HeaderText = "ID", DisplayMember = "warehouseid" },
                    new ColumnDescriptor { HeaderText = "Code", DisplayMember = "warehousecode", ColumnType = ColumnType.filter },
                    new ColumnDescriptor { HeaderText = "Name", DisplayMember = "warehousename" }
                },
                "SELECT * FROM public.tb_warehouse where (userids = '{}') IS NOT FALSE or @accountid = any(userids) ORDER BY warehouseid ASC;",
                "warehouseid",
                new { accountid = Account.accountid });

                // The picker can confirm only with exactly one row selected. That id is captured
                // into whid and the picker closes.
                Vmsupplier.CommandExecute = new RelayCommand(obj2 =>
                {
                    Guid[] selected = Vmsupplier.getSelecteds().Cast<Guid>().ToArray();
                    whid = selected.First();
                    Vmsupplier.Close();
                }, arg => Vmsupplier.getSelecteds().Length == 1);
                Vmsupplier.init();

                // If no warehouse was captured by the time init returns, start-up ends here.
                if (whid == Guid.Empty)
                {
                    Application.Current.Shutdown();
                    return;
                }

                Config.init();
                // The stored value is only compared as an opaque string. Each known value maps to
                // application type 1, 2 or 3, and anything else gives 0. Only type 1 also creates
                // the dcbanhang and dcBaoCao contexts from two further config strings.
                switch (Config.getconfigstring(ConfigItem.GetCopyright))
                {
                    case "Njk3MDkwODM0NDYxODg5NzIwODUzNzAwMzAxMDg5NTI=":
                        new dcbanhang(Config.getconfigstring(ConfigItem.GetConnect));
                        new dcBaoCao(Config.getconfigstring(ConfigItem.GetBackupConnect));
                        Account.applicationType = 1;
                        break;
                    case "MzYxMDIzNTc1OTA2MzExMzM5MDE5MDM3NzYxNjk0MjU=":
                        Account.applicationType = 2;
                        break;
                    case "Nzk3OTQ0ODk5MDc0Njc1NzI2NjAzNzg3MTMxMjQwMDc=":
                        Account.applicationType = 3;
                        break;
                    default:
                        Account.applicationType = 0;
                        break;
                }

                // The account type is passed as the admin flag, where 1 shows admin controls. The
                // DataContext is set before InitializeComponent so the XAML bindings find the view
                // model when they are created.
                vm = new WindowVM(Account.accounttype, whid);
                this.DataContext = vm;
                InitializeComponent();
            }
        }

        private void bthd_Click(object sender, RoutedEventArgs e)
        {
            var bills = new WindowBills();
            bills.ShowDialog();
            if (vm.Tab != null)
            {
                // Flipping the flag, rather than setting a fixed value, changes it on every return
                // from the bills dialog.
                vm.Tab.IsItemFocused = !vm.Tab.IsItemFocused;
            }
        }

        private void windownay_Closed(object sender, EventArgs e)
        {
            // Closing this window ends the whole application, including any other windows still
            // open.
            Application.Current.Shutdown();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The main window is hidden while the modal admin window is open and shown again when
            // it closes.
            this.Visibility = Visibility.Hidden;
            var admin = new WindowAdmin();
            admin.ShowDialog();
            this.Visibility = Visibility.Visible;
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            var nhapHoaDon = new WindowNhapHoaDon();
            nhapHoaDon.ShowDialog();
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            var window = new WindowShowUCControl(new UCAdminHDNhap());
            window.ShowDialog();
        }
    }
}
