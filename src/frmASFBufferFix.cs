/*
 * Takes files dropped on the form and runs each through ASFParse, which finds the Extended Stream
 * Properties objects and rewrites their buffer sizes; each file's result or error goes to its own
 * message box.
 */
using System;
using System.Windows.Forms;

namespace ASFBufferFix
{
  public partial class frmASFBufferFix : Form
  {
    public frmASFBufferFix()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Only file-drop data gets the Copy effect; other data is refused, so DragDrop never fires for
    /// it.
    /// </summary>
    private void frmASFBufferFix_DragEnter(object sender, DragEventArgs e)
    {
      // is this file drop data?
      if (e.Data.GetDataPresent(DataFormats.FileDrop))
        e.Effect = DragDropEffects.Copy;
    }

    private void frmASFBufferFix_DragDrop(object sender, DragEventArgs e)
    {
      // is it really file drop data?
      if (e.Data.GetDataPresent(DataFormats.FileDrop))
      {
        string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
        // FixFile catches its own errors, so one bad file does not stop the rest.
        for (int i = 0;i < files.Length;i++)
          FixFile(files[i]);
      }
    }

    private void FixFile(string path)
    {
      string header = System.IO.Path.GetFileName(path) + Environment.NewLine + Environment.NewLine;
      // The constructor must run first, since its parse records the offsets that FixBufferSizes
      // patches.
      try
      {
        // parse the file for Extended Stream Properties objects
        ASFParse parser = new ASFParse(path);
        // fix their buffer sizes
        int count = parser.FixBufferSizes();
        // show a simple alert
        MessageBox.Show(header + String.Format("Finished, patched {0} Extended Stream Properties objects.", count), "Done.", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
      }
      catch (Exception ex)
      {
        MessageBox.Show(header + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
    {
      MessageBox.Show(String.Format("ASF Buffer Fix v1.0.0{0}Copyright 2006 Pelvavo{0}http://www.pelvavo.example/", Environment.NewLine), "About", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
  }
}
