// Stands in for PowerPoint as the host of the SollaRo add-in (019), which only a PowerPoint with
// the VSTO runtime can load: it makes PowerPoint's Application (the stand-in), loads the add-in
// (ThisAddIn with the VSTO stand-in's Factory and the services that hand out the Application,
// then its start-up), makes its ribbon and raises Load, opens the .pptx given on the command line
// with one slide per slide of the file, and starts its show. Its window holds the ribbon's
// buttons and the show's keys (from the beginning, previous, next, end); closing it closes
// PowerPoint.
using System;
using System.ComponentModel.Design;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using SollaRo;
using PowerPoint = Microsoft.Office.Interop.PowerPoint.Application;

namespace PowerPointHost
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            PowerPoint powerPoint = new PowerPoint();
            ServiceContainer services = new ServiceContainer();
            services.AddService(typeof(PowerPoint), powerPoint);
            ThisAddIn addIn = new ThisAddIn(new Factory(), services);
            addIn.PerformStartup();
            MateRibbon ribbon = new MateRibbon();
            ribbon.PerformLoad();

            Presentation presentation = powerPoint.Presentations.Open(Path.GetFullPath(args[0]));
            using (ZipArchive file = ZipFile.OpenRead(presentation.FullName))
            {
                foreach (ZipArchiveEntry entry in file.Entries)
                {
                    if (Regex.IsMatch(entry.FullName, @"^ppt/slides/slide\d+\.xml$"))
                    {
                        presentation.Slides.Add(new Slide());
                    }
                }
            }
            SlideShowWindow show = presentation.SlideShowSettings.Run();

            FlowLayoutPanel panel = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill };
            foreach (RibbonTab tab in ribbon.Tabs)
            {
                foreach (RibbonGroup group in tab.Groups)
                {
                    foreach (RibbonControl control in group.Items)
                    {
                        if (group.Visible)
                        {
                            AddRibbonButtons(panel, control);
                        }
                    }
                }
            }
            AddButton(panel, "从头开始", () => { if (show.View.Slide == null) show = presentation.SlideShowSettings.Run(); });
            AddButton(panel, "上一张", () => { if (show.View.Slide != null) show.View.Previous(); });
            AddButton(panel, "下一张", () => { if (show.View.Slide != null) show.View.Next(); });
            AddButton(panel, "结束放映", () => { if (show.View.Slide != null) show.View.Exit(); });
            Form window = new Form { Text = "PowerPoint - " + Path.GetFileName(presentation.FullName), AutoSize = true };
            window.Controls.Add(panel);
            window.FormClosed += (s, e) =>
            {
                ribbon.PerformClose();
                addIn.PerformShutdown();
                powerPoint.Quit();
            };
            System.Windows.Forms.Application.Run(window);
        }

        /// <summary>
        /// The ribbon's button, or each button of its menu; hidden ones are left out.
        /// </summary>
        static void AddRibbonButtons(FlowLayoutPanel panel, RibbonControl control)
        {
            if (control is RibbonMenu menu)
            {
                foreach (RibbonControl item in menu.Items)
                {
                    AddRibbonButtons(panel, item);
                }
            }
            else if (control is RibbonButton button && button.Visible)
            {
                AddButton(panel, button.Label, button.PerformClick);
            }
        }

        static void AddButton(FlowLayoutPanel panel, string text, Action click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => click();
            panel.Controls.Add(button);
        }
    }
}
