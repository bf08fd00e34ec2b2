// Stand-in for Excel's COM interop assembly (Microsoft.Office.Interop.Excel). Excel is a host program and
// is not rebuilt: these types only hold what the program writes (a workbook with one sheet of cells) and
// show nothing; making the application visible opens no window.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public bool Visible { get; set; }
        public bool UserControl { get; set; }
        public Workbooks Workbooks { get; private set; }
    }

    public class Workbooks
    {
        private readonly List<Workbook> _books = new List<Workbook>();

        public object Add()
        {
            var book = new Workbook();
            _books.Add(book);
            return book;
        }
    }

    public class Workbook
    {
        private readonly Worksheet _sheet = new Worksheet();

        public object ActiveSheet
        {
            get { return _sheet; }
        }
    }

    public interface _Worksheet
    {
        string Name { get; set; }
        Range Cells { get; }
    }

    public class Worksheet : _Worksheet
    {
        private readonly Range _cells = new Range();

        public string Name { get; set; }

        public Range Cells
        {
            get { return _cells; }
        }
    }

    public class Range
    {
        private readonly Dictionary<KeyValuePair<int, int>, object> _values = new Dictionary<KeyValuePair<int, int>, object>();

        public object this[int row, int column]
        {
            get
            {
                object value;
                return _values.TryGetValue(new KeyValuePair<int, int>(row, column), out value) ? value : null;
            }
            set { _values[new KeyValuePair<int, int>(row, column)] = value; }
        }
    }
}
