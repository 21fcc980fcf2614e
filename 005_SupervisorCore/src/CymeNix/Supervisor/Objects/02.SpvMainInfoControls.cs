/*
 * Shows a configuration's top-level values as an object with Export and Print commands, which
 * produce the same report as a text file or as printed pages. Both commands go through
 * PrintOrExport: given a TextWriter it writes one line per value, and given PrintPageEventArgs it
 * draws a logo, a rule and the lines on the page. Printing across several pages relies on the
 * shared lastProperty and lastIndex fields. When a page fills, IncrementYpos records the last row
 * drawn and sets HasMorePages, and the next page call skips every row up to and including that
 * point. Each command clears lastProperty first, so a report starts from the top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CymeNix.Framework;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.UI;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Drawing.Imaging;
using System.IO;

namespace CymeNix.Supervisor.Objects
{
    [FxClass(UIClass = true, Translate = false, CommandDock = DockStyle.Right)]
    public class MainInfoControls : FxObject
    {
        /// <summary>
        /// The configuration whose values are reported; the two date getters return DateTime.Now
        /// when it is null.
        /// </summary>
        SpvConfiguration conf;
        public MainInfoControls(SpvConfiguration conf)
        {
            this.conf = conf;
        }

        [FxProperty(Label = "!strPropertySpvConfigurationRecordingDateTimeLabel")]
        public DateTime RecordingDateTime
        {
            get
            {
                if (conf == null)
                    return DateTime.Now;
                return conf.RecordingDateTime;
            }
        }
        [FxProperty(Label = "!strPropertySpvConfigurationUploadDateTimeLabel")]
        public DateTime UploadDateTime
        {
            get
            {
                if (conf == null)
                    return DateTime.Now;
                return conf.UploadDateTime;
            }
        }

        [FxCommand(Caption = "!strMethodFxCollectionExportCaption")]
        public void Export()
        {
            // A .txt save dialog that opens in the framework's shared open/save folder;
            // OverwritePrompt asks before an existing file is replaced.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.AddExtension = true;
            dialog.CheckFileExists = false;
            dialog.CheckPathExists = true;
            dialog.CreatePrompt = false;
            dialog.DefaultExt = "txt";
            dialog.DereferenceLinks = true;
            dialog.Filter = FxFramework.Framework.Translator.GetLocalizedString("!strPropertyFxInputBoxTextLabel") + "|*.txt";
            dialog.FilterIndex = 1;
            dialog.InitialDirectory = FxFramework.Framework.OpenSaveDialogPath;
            dialog.OverwritePrompt = true;
            dialog.RestoreDirectory = true;
            dialog.ShowHelp = false;
            dialog.Title = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralExportTitle");
            dialog.ValidateNames = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // Stores the chosen folder so the next open or save dialog starts there.
                FxFramework.Framework.OpenSaveDialogPath = Path.GetDirectoryName(dialog.FileName);
                // Save to file
                using (FileStream fs = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    using (TextWriter tw = new StreamWriter(fs, Encoding.Default))
                    {
                        // Clearing lastProperty makes PrintOrExport write every row; a value left
                        // over from an interrupted print would otherwise hide rows up to that
                        // point.
                        lastProperty = null;
                        PrintOrExport(null, tw);
                    }
                }
            }
        }

        [FxCommand(Caption= "!strMethodFxImageEditorToolbarSavePrintPrintCaption")]
        public void Print()
        {
            using (FxPrintControl pc = new FxPrintControl(null))
            {
                // BeforePrintDocument resets the resume point once per print run, and
                // BeginPrintDocument is the page handler that draws the content.
                pc.BeforePrintDocument += new System.Drawing.Printing.PrintEventHandler(printControl_BeforePrintDocument);
                pc.BeginPrintDocument += new System.Drawing.Printing.PrintPageEventHandler(printControl_BeginPrintDocument);
                pc.PrintDocument();
                pc.BeforePrintDocument -= new System.Drawing.Printing.PrintEventHandler(printControl_BeforePrintDocument);
                pc.BeginPrintDocument -= new System.Drawing.Printing.PrintPageEventHandler(printControl_BeginPrintDocument);
            }
        }
        void printControl_BeforePrintDocument(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            lastProperty = null;
        }


        /// <summary>
        /// Moves y down by inc and reports whether the page is full, meaning the new y plus
        /// marginSpace passes the bottom margin. For example, with bottom 1000, inc 17 and
        /// marginSpace 34, y = 950 becomes 967, and 967 + 34 = 1001 &gt; 1000. The property and
        /// index are then stored as the resume point, HasMorePages is set, and true tells the
        /// caller to stop drawing.
        /// </summary>
        private bool IncrementYpos(ref int y, int marginSpace, int inc, System.Drawing.Printing.PrintPageEventArgs e, FxClassPropertyInfo property, int index)
        {
            bool result = false;
            y += inc;
            if (y + marginSpace > e.MarginBounds.Bottom)
            {
                lastProperty = property;
                lastIndex = index;
                e.HasMorePages = true;
                result = true;
            }
            return result;
        }

        void printControl_BeginPrintDocument(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            PrintOrExport(e, null);
        }
        /// <summary>
        /// Resume point shared between page calls: null means draw normally, and non-null means
        /// skip rows until this property (and, for array rows, lastIndex) is reached, then draw
        /// from the next row.
        /// </summary>
        FxClassPropertyInfo lastProperty = null;
        int lastIndex = 0;

        private void PrintOrExport(System.Drawing.Printing.PrintPageEventArgs e, TextWriter writer)
        {
            // In export mode graphics stays null and the size locals stay zero; only the print
            // branch uses them.
            Graphics graphics = null;
            int xpos = 0;
            int ypos = 0;
            int propertyHeight = 0;
            int titleHeight = 0;
            int lineWidth = 0;
            if (e != null)
            {
                graphics = e.Graphics;
                xpos = e.MarginBounds.X;
                ypos = e.MarginBounds.Y;

                // Each page starts with the logo at the top-left of the margin area, then a
                // 2-pixel rule across the margin width, then a 20-unit gap before the first row.
                string path = @"\custom\";
                using (Bitmap logo = new Bitmap(FxFramework.Framework.GetResourceStream(Assembly.GetExecutingAssembly(), "CymeNix.Supervisor.Events.Images", "ReportLogo.png", path, true)))
                {
                    graphics.DrawImage(logo, xpos, ypos);
                    ypos += logo.Height + 5;
                }
                using (Pen redPen = new Pen(Color.Black, 2))
                {
                    graphics.DrawLine(redPen, xpos, ypos, e.MarginBounds.Right, ypos);
                }
                ypos += 20;
            }
            using (Font propertyTitleFont = new Font(FontFamily.GenericSerif, 10, FontStyle.Bold))
            {
                using (Font classTitleFont = new Font(FontFamily.GenericSerif, 9, FontStyle.Regular))
                {
                    if (e != null)
                    {
                        // Row heights come from measuring a sample string in each font and adding
                        // 1; lineWidth, twice the title height, is the space IncrementYpos keeps
                        // clear above the bottom margin.
                        if (propertyHeight == 0)
                        {
                            SizeF measure = graphics.MeasureString("Measure", classTitleFont);
                            propertyHeight = (int)measure.Height + 1;
                        }
                        if (titleHeight == 0)
                            titleHeight = (int)graphics.MeasureString("Measure", propertyTitleFont).Height + 1;

                        if (lineWidth == 0)
                            lineWidth = titleHeight * 2;
                    }

                    // Properties are visited in creation order on every page; rows that were
                    // already printed are skipped by the lastProperty test, not by starting at an
                    // offset.
                    foreach (FxClassPropertyInfo property in conf.ClassInfo.PropertiesByCreationOrder)
                    {
                        // The || is at top level, so properties named RecordingDateTime or
                        // UploadDateTime pass this test even while resuming. Other properties pass
                        // only when not resuming, shown in the UI and not of type SpvViewArrays.
                        if (lastProperty == null && (!property.FxPropertyAttribute.NoUI && (property.Property.PropertyType != typeof(SpvViewArrays))) 
                            || (property.Property.Name == "RecordingDateTime" || property.Property.Name == "UploadDateTime"))
                        {
                            //Class properties
                            if (property.FxPropertyAttribute.ForeColor != KnownColor.Transparent)
                            {
                                // A property whose ForeColor is not Transparent prints as a bold
                                // heading with titleHeight spacing; the branch below prints the
                                // others as indented values in the regular font.
                                string line = FxFramework.Framework.Translator.GetLocalizedString(property.Label) + ": " + property.GetValue(conf);
                                if (e != null)
                                {
                                    graphics.DrawString(line, propertyTitleFont, Brushes.Black, xpos, ypos);
                                    // True means the page is full after this heading; breaking out
                                    // of the property loop ends the page.
                                    if (IncrementYpos(ref ypos, lineWidth, titleHeight, e, property, 0))
                                        break;
                                }                                
                                else
                                    writer.WriteLine(line);
                            }
                            //Array values properties
                            else if (property.Property.PropertyType != typeof(MainInfoControls))
                            {
                                // Properties whose type is MainInfoControls are left out of the
                                // report.
                                string line = "   " + FxFramework.Framework.Translator.GetLocalizedString(property.Label) + ": " + property.GetValue(conf);
                                if (e != null)
                                {
                                    graphics.DrawString(line, classTitleFont, Brushes.Black, xpos, ypos);
                                    if (IncrementYpos(ref ypos, lineWidth, propertyHeight, e, property, 0))
                                        break;
                                }
                                else
                                    writer.WriteLine(line);
                            }
                        }
                        else if (property.Property.PropertyType == typeof(SpvViewArrays))
                        {
                            // maxNumber is the length of the configuration array that gives this
                            // list's element count, or 0 when that array is null. A name outside
                            // the switch leaves maxNumber at 0 and arrays null, so the loop below
                            // does not run.
                            int maxNumber = 0;
                            SpvViewArrays arrays = null;
                            switch (property.Property.Name)
                            {
                                case "CamerasList":
                                    maxNumber = conf.CamerasName == null ? 0 : conf.CamerasName.Length;
                                    arrays = conf.CamerasList;
                                    break;
                                case "VMDList":
                                    maxNumber = conf.VmdNumber == null ? 0 : conf.VmdNumber.Length;
                                    arrays = conf.VMDList;
                                    break;
                                case "ShiftsList":
                                    maxNumber = conf.ShiftInitHour == null ? 0 : conf.ShiftInitHour.Length;
                                    arrays = conf.ShiftsList;
                                    break;
                                case "InputsList":
                                    maxNumber = conf.InputName == null ? 0 : conf.InputName.Length;
                                    arrays = conf.InputsList;
                                    break;
                                case "OutputsList":
                                    maxNumber = conf.OutputName == null ? 0 : conf.OutputName.Length;
                                    arrays = conf.OutputsList;
                                    break;
                                case "PecosList":
                                    maxNumber = conf.MisarelName == null ? 0 : conf.MisarelName.Length;
                                    arrays = conf.PecosList;
                                    break;
                            }
                            // Each index i prints one group: one row per member property of the
                            // SpvViewArrays, showing element i of that property's list, followed
                            // by a blank line.
                            for (int i = 0; i < maxNumber; i++)
                            {
                                FxClassPropertyInfo lastArrayProperty = null;
                                foreach (PropertyInfo pbin in arrays.Properties)
                                {
                                    // The member is looked up by name in the configuration's class
                                    // info to get its label; this same object is compared with
                                    // lastProperty when resuming.
                                    FxClassPropertyInfo propertyArray = (FxClassPropertyInfo)conf.ClassInfo.PropertiesByName[pbin.Name];                                    
                                    if (lastProperty == null)
                                    {
                                        IList theList = pbin.GetValue(conf, null) as IList;
                                        string value = "";
                                        object objVal = pbin.GetValue(conf, null);
                                        // A missing list, a null element and an element whose text
                                        // is empty all print as an empty value after the label.
                                        if (theList != null && theList[i] != null && !string.IsNullOrEmpty(theList[i].ToString()))
                                            value = theList[i].ToString();
                                        string line = "   " + FxFramework.Framework.Translator.GetLocalizedString(propertyArray.Label) + ": " + value;
                                        if (e != null)
                                        {
                                            graphics.DrawString(line, classTitleFont, Brushes.Black, xpos, ypos);
                                            if (IncrementYpos(ref ypos, lineWidth, propertyHeight, e, propertyArray, i))
                                                break;
                                        }
                                        else
                                            writer.WriteLine(line);
                                        // Remembers the last row drawn in this group so the blank
                                        // separator can record it as the resume point.
                                        lastArrayProperty = propertyArray;
                                    }
                                    // While resuming, reaching the row drawn last on the previous
                                    // page clears lastProperty, so drawing restarts at the next
                                    // member or the next index.
                                    if (lastProperty == propertyArray && lastIndex == i)
                                        lastProperty = null;
                                }
                                // A page break inside the member loop only left that inner loop;
                                // this check stops the index loop as well.
                                if (e != null && e.HasMorePages)
                                    break;

                                // The blank separator is written only if some row of this group
                                // was output. If it fills the page, recording the group's last
                                // member at index i makes the next page skip the rest of the group
                                // and start at i + 1.
                                if (lastArrayProperty != null)
                                {
                                    if (e != null)
                                    {
                                        graphics.DrawString("", classTitleFont, Brushes.Black, xpos, ypos);
                                        if (IncrementYpos(ref ypos, lineWidth, propertyHeight, e, lastArrayProperty, i))
                                            break;
                                    }
                                    else
                                        writer.WriteLine();
                                }
                            }
                            // Carries the page break out of the outer property loop.
                            if (e != null && e.HasMorePages)
                                break;
                        }

                        //Set lastProperty to null
                        if (lastProperty == property)
                            lastProperty = null;
                    }
                }
            }
        }
    }
}
