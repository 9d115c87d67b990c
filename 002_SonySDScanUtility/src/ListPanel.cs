/*
 * Rebuilds a panel's children from a map of drive letters to media information. Each call first
 * disposes every existing child. It then stacks one FoldingPanel per entry from top to bottom,
 * ordered by LifeStatus. When the map is empty it shows a single centered status label instead.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Sony.SDScanUtility
{
    public class ListPanel : Panel
    {
        private IContainer components = null;

        public ListPanel()
        {
            this.InitializeComponent();
        }

        public void Synchronize(Dictionary<char, MediaInformationResource> driveList)
        {
            // The children are copied to an array before Clear because Clear only detaches
            // controls; the copy lets each old control still be disposed afterwards.
            Control[] previous = this.Controls.Cast<Control>().ToArray();
            this.Controls.Clear();
            foreach (Control control in previous)
            {
                control.Dispose();
            }

            if (0 < driveList.Count)
            {
                int height = 0;

                // OrderBy is stable, so entries with equal LifeStatus keep the dictionary's
                // enumeration order.
                foreach (var item in driveList.OrderBy(pair => pair.Value.LifeStatus))
                {
                    var child = new FoldingPanel(item.Key, item.Value);
                    child.Top = height;
                    // Each panel starts where the previous one ends: a first panel at Top 0 with
                    // height 40 puts the second at Top 40.
                    height = child.Bottom;

                    this.Controls.Add(child);
                }

                // Hide the last separator line.
                if (3 <= driveList.Count)
                {
                    // The last child is the panel sorted last; the as-cast gives null for any
                    // other control type, so the call is then skipped.
                    FoldingPanel child = this.Controls[this.Controls.Count - 1] as FoldingPanel;
                    if (child != null)
                    {
                        child.HideSeparator();
                    }
                }
            }
            else
            {
                this.Controls.Add(CreateUnconnectedLabel());
            }
        }

        private static Label CreateUnconnectedLabel()
        {
            return new Label()
            {
                Location = new Point(20, 142),
                Size = new Size(445, 13),
                Text = MultilingualResource.MultilingualResource.Main_StatusNotInserted,
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = SystemColors.WindowFrame,
            };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
