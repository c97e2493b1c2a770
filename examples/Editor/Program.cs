using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Garrirel.Reporting.Design;

// Shows the XML editor in a form holding a small report whose one syntax error (an end tag that does
// not match its start tag) is found by the XML reader and marked. The form closes itself after three
// seconds, or as soon as it is shown when the program is given any argument.
internal static class Program
{
    private const string Report = "<?xml version=\"1.0\"?>\n"
        + "<Report Name=\"Income\">\n"
        + "  <!-- one field per line -->\n"
        + "  <Field Name=\"Salary\">12 500</Field>\n"
        + "  <Field Name=\"Interest\">340</Fild>\n"
        + "</Report>\n";

    [STAThread]
    private static int Main(string[] args)
    {
        Form form = new Form { Text = "Report XML", ClientSize = new Size(520, 220) };
        XMLEditor editor = new XMLEditor { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None };
        form.Controls.Add(editor);
        editor.Text = Report;
        try
        {
            new XmlDocument().LoadXml(Report);
        }
        catch (XmlException exception)
        {
            EditorBase.PositionInfo error = new EditorBase.PositionInfo(exception.LineNumber - 1, exception.LinePosition - 1);
            string name = editor.ValueFromPosition(error);
            editor.MarkAsSyntaxError(error, name.Length);
            editor.CurrentPosition = error;
            Console.WriteLine("Syntax error marked at line {0}, position {1}: '{2}'", error.Line + 1, error.LinePosition + 1, name);
            Console.WriteLine("  {0}", exception.Message);
            Console.WriteLine("  inside element '{0}'", editor.GetParentElementName(error));
        }
        Timer close = new Timer { Interval = args.Length > 0 ? 100 : 3000 };
        close.Tick += (sender, e) => form.Close();
        form.Shown += (sender, e) => close.Start();
        Application.Run(form);
        return 0;
    }
}
