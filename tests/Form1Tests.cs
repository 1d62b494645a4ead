using System.Windows.Forms;
using Xunit;

public class Form1Tests
{
    [Fact]
    public void StartShowsTheDiskPartLine()
    {
        using (var form = Ui.Open())
        {
            string status = Ui.Get<ToolStripStatusLabel>(form, "toolStripStatusLabel1").Text;
            Assert.StartsWith("OS ver:", status);
            // The OS version varies by host, so only the prefix and the DiskPart field are fixed.
            Assert.EndsWith(" DiskPart:1", status);
        }
    }

    [Fact]
    public void SelectImageWithAPathClearsIt()
    {
        using (var form = Ui.Open())
        {
            var box = Ui.Get<TextBox>(form, "ImagePathTextBox");
            box.Text = "/tmp/some.img";
            Assert.Equal("/tmp/some.img", Ui.Get<string>(form, "rw_usb_image"));

            // With a path already set, the click clears it and shows no message box.
            Assert.Empty(Ui.Click(form, "SelectImageButton_Click"));

            Assert.Equal("", box.Text);
            Assert.Equal("", Ui.Get<string>(form, "rw_usb_image"));
        }
    }
}
