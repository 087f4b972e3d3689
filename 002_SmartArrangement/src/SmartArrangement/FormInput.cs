/*
 * Builds a modal dialog that edits any object through a property grid filling the window. Edits go
 * straight into the object, so Cancel sets the dialog result but does not undo them. Enter and
 * Escape are mapped to OK and Cancel.
 */
using System.Windows.Forms;

namespace SmartArrangement
{
    /// <summary>
    /// Shows the properties of an option object for editing; ShowDialog returns OK or Cancel.
    /// </summary>
    public class FormInput : Form
    {
        public FormInput(object option)
        {
            Text = option.GetType().Name;
            Width = 360;
            Height = 420;
            StartPosition = FormStartPosition.CenterParent;

            PropertyGrid grid = new PropertyGrid();
            grid.Dock = DockStyle.Fill;
            grid.SelectedObject = option;

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Dock = DockStyle.Bottom;
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Dock = DockStyle.Bottom;

            // Docked controls are laid out from the last added to the first. Cancel takes the
            // bottom edge, OK sits above it, and the grid fills what is left.
            Controls.Add(grid);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
