using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LogView.Templates;

namespace LogView.Common
{
    /// <summary>
    /// Shared jobs of the logger views: saving and loading their DataSet, and the register panel's
    /// check boxes.
    /// </summary>
    public static class clsCommon
    {
        #region Save and load
        //------------------------------------------------
        /// <summary>
        /// Saves ds as an XML file "*.&lt;fileTag&gt;" in dataDir, chosen in a save dialog. A saved
        /// set disables btnSave, which marks unsaved data. rowCount 0: nothing to save.
        /// </summary>
        public static void SaveData(DataSet ds, string dataDir, Button btnSave, int rowCount, string title, string fileTag)
        {
            if (rowCount == 0)
            {
                new FrmMessageBox(Language.Language.Default.ThereIsNoDataInTheLogger, title).ShowDialog();
                return;
            }
            try
            {
                Directory.CreateDirectory(dataDir);
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = title,
                    InitialDirectory = dataDir,
                    Filter = FileFilter(fileTag),
                    DefaultExt = fileTag,
                    AddExtension = true,
                    FileName = fileTag + "_" + DateTime.Now.ToString("yyyyMMdd_HHmm")
                };
                if (ShowDialog(dialog, btnSave) == true)
                {
                    ds.WriteXml(dialog.FileName, XmlWriteMode.IgnoreSchema);
                    btnSave.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                new FrmMessageBox(Language.Language.Default.Error + ":\r\n" + ex.Message, title).ShowDialog();
            }
        }

        //------------------------------------------------
        /// <summary>
        /// Replaces the content of ds with a file saved by SaveData. Unsaved data (btnSave enabled)
        /// is offered for saving first. ucData (UCData or UCHistogram) is emptied before the set
        /// changes. Returns false on cancel or failure.
        /// </summary>
        public static bool LoadData(UserControl ucData, DataSet ds, string dataDir, Button btnSave, int rowCount, string title, string fileTag)
        {
            // btnSave stays enabled until a save or a load succeeds, so data kept after a
            // cancelled load can still be saved.
            if (btnSave.IsEnabled && rowCount > 0)
            {
                FrmMessageBox question = new FrmMessageBox(Language.Language.Default.DoYouWishToSaveTheData + "\r\n" +
                    Language.Language.Default.BeforeYouLoadANewSetOfData, title, MessageBoxButton.YesNo);
                if (question.ShowDialog() == true)
                    SaveData(ds, dataDir, btnSave, rowCount, title, fileTag);
            }
            try
            {
                Directory.CreateDirectory(dataDir);
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = title,
                    InitialDirectory = dataDir,
                    Filter = FileFilter(fileTag),
                    CheckFileExists = true
                };
                if (ShowDialog(dialog, btnSave) != true)
                    return false;

                ClearView(ucData);
                ds.Clear();
                ds.ReadXml(dialog.FileName, XmlReadMode.IgnoreSchema);
                btnSave.IsEnabled = false;
                return true;
            }
            catch (Exception ex)
            {
                new FrmMessageBox(Language.Language.Default.Error + ":\r\n" + ex.Message, title).ShowDialog();
                return false;
            }
        }

        static string FileFilter(string fileTag)
        {
            return fileTag + " (*." + fileTag + ")|*." + fileTag;
        }

        // The dialog belongs to the window of the view's button.
        static bool? ShowDialog(Microsoft.Win32.CommonDialog dialog, DependencyObject element)
        {
            Window owner = Window.GetWindow(element);
            return owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
        }

        // The view lets go of the old rows before the set is cleared and refilled.
        static void ClearView(UserControl ucData)
        {
            if (ucData is UCData data)
            {
                data.ItemsSource = null;
                data.UpdateVisibilityAndHeaders();
            }
            else if (ucData is UCHistogram histogram)
            {
                histogram.ItemsSource = null;
                histogram.UpdateVisibilityAndHeaders();
            }
        }
        #endregion

        #region Register check boxes
        //------------------------------------------------
        static IEnumerable<UCRegisterCheckBox> Boxes(WrapPanel panel)
        {
            return panel.Children.OfType<UCRegisterCheckBox>();
        }

        /// <summary>
        /// The panel's check boxes as a bit mask: bit i is the i-th box (at most 64 boxes).
        /// </summary>
        public static ulong GetCmbSettings(WrapPanel panel)
        {
            List<ulong> masks;
            GetCmbSettings(panel, out masks);
            return masks[0];
        }

        /// <summary>
        /// The panel's check boxes as bit masks of 64 boxes each (always at least one mask).
        /// </summary>
        public static void GetCmbSettings(WrapPanel panel, out List<ulong> masks)
        {
            masks = new List<ulong> { 0 };
            int i = 0;
            foreach (UCRegisterCheckBox box in Boxes(panel))
            {
                if (i / 64 == masks.Count)
                    masks.Add(0);
                if (box.Checked)
                    masks[i / 64] |= 1UL << (i % 64);
                i++;
            }
        }

        /// <summary>
        /// Checks the panel's boxes from a mask made by GetCmbSettings.
        /// </summary>
        public static void RestoreCmbSettings(ulong mask, WrapPanel panel)
        {
            RestoreCmbSettings(new List<ulong> { mask }, panel);
        }

        public static void RestoreCmbSettings(List<ulong> masks, WrapPanel panel)
        {
            int i = 0;
            foreach (UCRegisterCheckBox box in Boxes(panel))
            {
                box.Checked = i / 64 < masks.Count && (masks[i / 64] & (1UL << (i % 64))) != 0;
                i++;
            }
        }

        /// <summary>
        /// true when a shown box is checked.
        /// </summary>
        public static bool IsAnyRCBChecked(WrapPanel panel)
        {
            return Boxes(panel).Any(box => box.Visibility == Visibility.Visible && box.Checked);
        }

        /// <summary>
        /// Checks every shown box; boxes hidden for the meter model stay as they are.
        /// </summary>
        public static void SelectAll(WrapPanel panel)
        {
            foreach (UCRegisterCheckBox box in Boxes(panel))
            {
                if (box.Visibility == Visibility.Visible)
                    box.Checked = true;
            }
        }

        public static void SelectNone(WrapPanel panel)
        {
            foreach (UCRegisterCheckBox box in Boxes(panel))
                box.Checked = false;
        }
        #endregion
    }
}
