/*
 * Covers three helpers. MultiPropertyComparer sorts rows on several property descriptors, RegTool
 * reads and writes values in the user's registry, and RegTool saves a form's place and size and
 * gives them back to the next form shown under the same key. The registry values written here
 * under VdcDorvaviaTests and VdcDorvaviaTestForm are not deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VdcDorvavia;
using Xunit;

namespace VdcDorvavia.Tests
{
    public class SortAndRegistryTests
    {
        public class Row
        {
            public string Name { get; set; }
            public int Number { get; set; }
            public DateTime When { get; set; }
            public DayOfWeek Day { get; set; }
        }

        /// <summary>
        /// The list is sorted in place and is reused by the next assert, so each sort starts from
        /// the order the previous one left.
        /// </summary>
        private static List<string> Sort(List<Row> rows, bool excludeTime, params SortProperty[] order)
        {
            rows.Sort(new MultiPropertyComparer<Row>(order.ToList()) { ExcludeTimeFromDate = excludeTime });
            return rows.Select(r => r.Name).ToList();
        }

        [Fact]
        public void ComparerSortsOnSeveralPropertiesAndDates()
        {
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(Row));
            DateTime day = new DateTime(2026, 12, 13);
            List<Row> rows = new List<Row>
            {
                new Row { Name = "a", Number = 2, When = day.AddHours(9) },
                new Row { Name = "b", Number = 1, When = day.AddHours(8) },
                new Row { Name = "c", Number = 2, When = day.AddHours(7) },
            };

            // Number ascending puts b (1) first, and the tie between a and c (both 2) goes to Name
            // descending: c before a.
            Assert.Equal(new[] { "b", "c", "a" }, Sort(rows, false,
                new SortProperty(props["Number"], SortOrder.ASC), new SortProperty(props["Name"], SortOrder.DESC)));
            // Hours 7, 8 and 9 give c, b, a.
            Assert.Equal(new[] { "c", "b", "a" }, Sort(rows, false,
                new SortProperty(props["When"], SortOrder.ASC), new SortProperty(props["Name"], SortOrder.ASC)));
            // With time excluded, all three dates are the same day and tie, so Name descending
            // decides: c, b, a.
            Assert.Equal(new[] { "c", "b", "a" }, Sort(rows, true,
                new SortProperty(props["When"], SortOrder.ASC), new SortProperty(props["Name"], SortOrder.DESC)));

            rows.Add(new Row { Number = 3 });
            // The added row has a null Name, which sorts ahead of every other name in ascending
            // order.
            Assert.Equal(new[] { null, "a", "b", "c" }, Sort(rows, false, new SortProperty(props["Name"], SortOrder.ASC)));
        }

        [Fact]
        public void RegistryKeepsValuesAndObjectProperties()
        {
            RegTool.RegIO(true, "VdcDorvaviaTests\\Value", "kept");
            Assert.Equal("kept", RegTool.RegIO(false, "VdcDorvaviaTests\\Value"));
            // A value never written returns the default that was passed in.
            Assert.Equal("default", RegTool.RegIO(false, "VdcDorvaviaTests\\NeverWritten", "default"));

            Row row = new Row { Name = "row", Number = 7, Day = DayOfWeek.Friday };
            RegTool.RegIOCopy(true, row, "VdcDorvaviaTests\\Row_", "Name", "Number", "Day");
            // The int and enum properties come back as their own types, not as strings.
            Row restored = (Row)RegTool.RegIOCopy(false, new Row(), "VdcDorvaviaTests\\Row_", "Name", "Number", "Day");
            Assert.Equal("row", restored.Name);
            Assert.Equal(7, restored.Number);
            Assert.Equal(DayOfWeek.Friday, restored.Day);
        }

        private static Form ShowForm(Point location, Size size)
        {
            // Manual placement makes the form use the location given here unless the restore
            // replaces it.
            Form form = new Form { StartPosition = FormStartPosition.Manual, Location = location, Size = size };
            RegTool.PreserveRestoreLocationSize(form, "VdcDorvaviaTestForm");
            form.Show();
            return form;
        }

        [Fact]
        public void FormGetsBackItsPlaceAndSizeOnlyWhereItFits()
        {
            Form first = ShowForm(new Point(10, 10), new Size(200, 150));
            // Moving and resizing after Show, then closing, is what gets saved under the key.
            first.Location = new Point(40, 30);
            first.Size = new Size(250, 180);
            first.Close();

            Form second = ShowForm(new Point(10, 10), new Size(200, 150));
            // The second form asks for 10,10 and 200×150 but gets the saved place and size.
            Assert.Equal(new Point(40, 30), second.Location);
            Assert.Equal(new Size(250, 180), second.Size);
            second.Close();

            // An X of 100000 lies off every screen, so nothing is restored and the form keeps its
            // own 200×150 size.
            RegTool.RegIO(true, "VdcDorvaviaTestForm\\Location_X", "100000");
            Form offScreen = ShowForm(new Point(10, 10), new Size(200, 150));
            Assert.Equal(new Size(200, 150), offScreen.Size);
            offScreen.Close();
        }
    }
}
