using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;

namespace LogView.Common
{
    /// <summary>
    /// Interaction logic for FrmAboutBox.xaml
    /// </summary>

    public partial class FrmAboutBox : UserControl
    {
        /// <summary>
        /// Row shape for the assembly grid; the property names must stay Name and Title because the
        /// XAML column bindings use those paths.
        /// </summary>
        public class DllInfo
        {
            private string _Name;
            private string _Title;

            public DllInfo(string name, string title)
            {
                Name = name;
                Title = title;
            }

            public string Name 
            {
                get { return _Name; } 
                private set {_Name = value; } 
            }
            public string Title
            {
                get { return _Title; }
                private set { _Title = value; }
            }
        }

        public FrmAboutBox()
        {
            InitializeComponent();
            // The grid is filled before the labels are set. LocalizeMe reads the program version,
            // which can open a dialog while the control is still being built.
            FrmAboutBox_Load();
            LocalizeMe();
        }



        public void LocalizeMe()
        {
            Headline.Content = LogView.Common.Language.Language.Default.About + " " + AssemblyTitle;
            lblProductName.Content = "" + AssemblyProduct;
            lblVersion.Content = LogView.Common.Language.Language.Default.Version + " " + GetCurrentProgramVersion + " - "
                + AssemblyDescription;
            lblCopyright.Content = "" + AssemblyCopyright;
            lblCompanyName.Content = "" + AssemblyCompany;
        }


        #region Assemblyattribut accessors
        public static string AssemblyTitle
        {
            // Falls back to the file name from the CodeBase URI when there is no title attribute
            // or the title is empty.
            get
            {
                // Get all Title attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
           
                // If there is at least one Title attribute
                if (attributes.Length > 0)
                {
                    // Select the first one
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // If it is not an empty string, return it
                    if (titleAttribute.Title != "")
                        return titleAttribute.Title;
                }
                // If there was no Title attribute, or if the Title attribute was the empty string, 
                // return the .exe name
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        private string GetCurrentProgramVersion
        {
            // Outside a ClickOnce install this returns the localized "not available" text. Any
            // failure also falls back to that text, after showing the error in a dialog.
            get
            { 
                string retVal = LogView.Common.Language.Language.Default.NotAvailable;
                string versionText = retVal;
                try
                {
                    if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                    {
                        System.Deployment.Application.ApplicationDeployment ad =
                            System.Deployment.Application.ApplicationDeployment.CurrentDeployment;
                        if (ad != null)
                        {
                            if (ad.CurrentVersion != null)
                            {
                                versionText = ad.CurrentVersion.ToString();
                            }
                        }
                        else
                        {
                            // Reports a deployed app that has no current deployment; the version
                            // stays "not available".
                            FrmMessageBox msgBox = new FrmMessageBox("ApplicationDeployment.CurrentDeployment == null");
                            msgBox.ShowDialog();
                        }
                    }
                }
                catch (Exception ex)
                {
                    versionText = retVal;
                    FrmMessageBox msgBox = new FrmMessageBox(LogView.Common.Language.Language.Default.ProgramErrorIn + " GetCurrentProgramVersion:\r\n" + ex.Message);
                    msgBox.ShowDialog();
                }                
                
                return versionText;
            }
            
        }

        public static string AssemblyDescription
        {
            get
            {
                // Get all Description attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                // If there aren't any Description attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Description attribute, return its value
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public static string AssemblyProduct
        {
            get
            {
                // Get all Product attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // If there aren't any Product attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Product attribute, return its value
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public static string AssemblyCopyright
        {
            get
            {
                // Get all Copyright attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                // If there aren't any Copyright attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Copyright attribute, return its value
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public static string AssemblyCompany
        {
            get 
            {
                // Get all Company attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                // If there aren't any Company attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Company attribute, return its value
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        #endregion

        #region About
        /// <summary>
        /// Fills the About grid with loaded assemblies, leaving out platform and tool assemblies by
        /// name.
        /// </summary>
        private  void FrmAboutBox_Load()
        {
            //Populate Datatabel
            DataTable dT = new DataTable();

            DataColumn dC0 = new DataColumn ("Name");

            DataColumn dC1 = new DataColumn ("Title");

            dT.Columns.Add(dC0); 
            dT.Columns.Add(dC1);

            DataRow dR;
            // Counts only assemblies that pass the name filter.
            uint i = 0;


            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                // LastIndexOf < 0 means the text appears nowhere in the name. Any name containing
                // one of these words is excluded, so "MySystemTools" is left out as well as
                // "System.Xml".
                if (( a.GetName().Name.LastIndexOf("System") < 0)
                    && (a.GetName().Name.LastIndexOf("Microsoft") < 0)
                    && (a.GetName().Name.LastIndexOf("Infragistics2") < 0)
                    && (a.GetName().Name.LastIndexOf("vshost") < 0)
                    && (a.GetName().Name.LastIndexOf("Accessibility") < 0) // Needed by Infragistics
                    && (a.GetName().Name.LastIndexOf("mscorlib") < 0) // Needed by Infragistics
                    )
                {
                    // The first assembly that passes the filter is never listed, because it is
                    // reached while i is still 0.
                    if (i > 0)
                    {
                        dR = dT.NewRow();
                        dR[0] = a.GetName().Name;
                        dR[1] = ShowAssemblyProduct(a);
                        // Assemblies without a title, or with an empty one, are dropped, so the
                        // grid lists only titled components.
                        if (dR[1].ToString() != "")
                        {

                            dT.Rows.Add(dR);
                        }
                    }
                    i++;
                }
            }

            dgvAssemblies.ItemsSource = ConvertToDllInfo(dT);

        }

        /// <summary>
        /// Copies the table rows into DllInfo objects so the grid binds to plain properties and not
        /// to DataRow columns.
        /// </summary>
        private List<DllInfo> ConvertToDllInfo(DataTable dataTable)
        { 
            List<DllInfo> innerDlls = new List<DllInfo>();

            foreach (DataRow dr in dataTable.Rows)
            {
                if (dr != null && dr.RowState != DataRowState.Deleted)
                {
                    innerDlls.Add(new DllInfo(dr["Name"].ToString(), dr["Title"].ToString()));
                }
            }
            return innerDlls;
        }

        /// <summary>
        /// Despite its name, this returns the title attribute, or an empty string when there is
        /// none. The caller uses the empty string to drop the row.
        /// </summary>
        public static string ShowAssemblyProduct( Assembly asm)
        {
            // Get all Title attributes on this assembly
            object[] attributes = asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            // If there aren't any Title attributes, return an empty string
            if (attributes.Length == 0)
                return "";
            // If there is a Title attribute, return its value
            return ((AssemblyTitleAttribute)attributes[0]).Title;
        }

        private void dgvAssemblies_MouseMove(object sender, MouseEventArgs e)
        {   // WPF datagrid headers bug´r it will not change header if not visibility is not making a change - http://wpftoolkit.codeplex.com/discussions/397162
            // Hiding and then showing again forces the grid to redraw its headers. Setting Visible
            // alone would change nothing and trigger no redraw.
            dgvAssemblies.Visibility = Visibility.Hidden; 
            dgvAssemblies.Visibility = Visibility.Visible;
        }

        private void dgvAssemblies_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {   // WPF datagrid headers bug´r it will not change header if not visibility is not making a change - http://wpftoolkit.codeplex.com/discussions/397162
            dgvAssemblies.Visibility = Visibility.Hidden;
            dgvAssemblies.Visibility = Visibility.Visible;
        }

        private void dgvAssemblies_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {   // WPF datagrid headers bug´r it will not change header if not visibility is not making a change - http://wpftoolkit.codeplex.com/discussions/397162
            dgvAssemblies.Visibility = Visibility.Hidden;
            dgvAssemblies.Visibility = Visibility.Visible;
        }

        #endregion

        /// <summary>
        /// Headers are set on Loaded, after the columns from the XAML exist. The empty catch keeps
        /// a header failure from stopping the control from loading.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                dgvAssemblies.Columns[0].Header = LogView.Common.Language.Language.Default.Name;
                dgvAssemblies.Columns[1].Header = LogView.Common.Language.Language.Default.Information;
            }
            catch
            {
            }
        }

    }
}
