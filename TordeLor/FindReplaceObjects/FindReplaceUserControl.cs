/*
 * Collects find/replace settings from the form, copies them into a FindReplaceViewModel and calls
 * its RunFindReplace, then shows the outcome in the status label. Load creates the view model,
 * collapses the form to a 193-pixel height, hides the three option groups and sets default control
 * states; the expand button switches between that collapsed layout and a 383-pixel expanded one.
 * The pick button stores an object selection on the view model, and the selection-mode combo
 * reports on it. Every handler that touches findReplace depends on Load having created it first.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TordeLor.Properties;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;


namespace TordeLor.FindReplaceObjects
{
    public partial class FindReplaceUserControl : Form
    {
        /// <summary>
        /// Stays null until the Load handler runs; it also holds state across runs, such as the
        /// picked selection and the type list.
        /// </summary>
        public FindReplaceViewModel findReplace;

        public enum Status
        {
            DONE = 0,
            REPLACE = 1,
            REPLACEALL = 2,
            CANCEL = 3
        }
        /// <summary>
        /// Starts as CANCEL, and in this class only the Replace All handler changes it, to
        /// REPLACEALL, just before the view model is run.
        /// </summary>
        public Status statuslive = Status.CANCEL;
        
        # region FORM EVENTS

        // CONSTRUCTOR
        public FindReplaceUserControl()
        {
            InitializeComponent();

        }

        // ON INITIALIZE
        private void FindReplaceDialog_Load(object sender, EventArgs e)
        {
            // Built here rather than in the constructor, so the click and change handlers below
            // only work once the form has loaded.
            findReplace = new FindReplaceViewModel();

            AutoSize = true;
            OnResize(e);
            // 193 is the collapsed height, equal to the designer's MinimumSize height, so only the
            // find/replace fields and buttons show.
            Size newsize = new Size(Width, 193);
            Size = newsize;
            button_expandOptions.Image = Resources.CYVOTOR_expandboxbutton;

            groupBox_objectTypes.Visible = false;
            groupBox_otheroptions.Visible = false;
            groupBox_pointOptions.Visible = false;

            // The designer leaves this box unchecked, so setting it to true raises CheckedChanged,
            // which ticks every object type; by default all twelve types are included.
            checkBox_selectDeselect.Checked = true;
            checkBox_changeDescriptions.Checked = false;
            checkBox_addPrefix.Checked = false;
            textBox_addPrefix.Enabled = false;
            checkBox_addSuffix.Checked = false;
            textBox_addSuffix.Enabled = false;
            checkBox_pointRenumbering.Checked = false;            
            textBox_newPointPrefix.Enabled = false;
            textBox_startNumber.Enabled = false;
            textBox_increment.Enabled = false;
            textBox_newPointSuffix.Enabled = false;

            // Index 0 is "Entire Drawing", so a fresh form works on the whole drawing until
            // objects are picked.
            comboBox_selectionMode.SelectedIndex = 0;

        }

        // CLOSE BUTTON
        private void button_done_Click(object sender, EventArgs e)
        {            
            Close();
        }

        private void button_replaceAll_Click(object sender, EventArgs e)
        {
            ChangeStatus("Renaming Objects...", 1);
            findReplace.str_find = this.textBox_find.Text;
            findReplace.str_replace = this.textBox_replace.Text;
            findReplace.changeDescriptions = checkBox_changeDescriptions.Checked;
            // Index 0 is "Entire Drawing"; index 1, "Selected", makes the view model use the
            // stored user selection instead.
            if (comboBox_selectionMode.SelectedIndex == 0)
            {
                findReplace.changeEntireDrawing = true;
            }
            else
            {
                findReplace.changeEntireDrawing = false;
            }
            findReplace.addprefix = checkBox_addPrefix.Checked;
            findReplace.addprefix_text = textBox_addPrefix.Text;
            findReplace.addsuffix = checkBox_addSuffix.Checked;
            findReplace.addsuffix_text = textBox_addSuffix.Text;

            // Build up an array of checked object types to be checked against (names of types must match with Civil object types)
            findReplace.objectsToRename.Clear();
            for (int i = 0; i < checkedListBox_objectTypes.Items.Count; i++)
            {
                if (checkedListBox_objectTypes.GetItemChecked(i))
                {
                    string objectname = checkedListBox_objectTypes.Items[i].ToString();
                    findReplace.objectsToRename.Add(objectname);
                }
            }

            if (checkBox_pointRenumbering.Checked)
            {
                // Check for number format in 2 fields
                double result = 0;
                // The parsed value is thrown away and both fields are parsed again below. An early
                // return leaves statuslive unchanged and skips the run, but the find/replace and
                // prefix fields above are already copied to the view model.
                if (Double.TryParse(textBox_startNumber.Text, out result) == false)
                {
                    ChangeStatus("Start Number must be a number", 2);
                    return;
                }
                else if (Double.TryParse(textBox_increment.Text, out result) == false)
                {
                    ChangeStatus("Increment must be a number", 2);
                    return;
                }
                else
                {
                    // convert to doubles and add to findReplace from UI text boxes
                    findReplace.renumberStart = Double.Parse(textBox_startNumber.Text);
                    // For example, start "100" and increment "1" store 100.0 and 1.0; a field left
                    // blank fails TryParse and stops the run with a message.
                    findReplace.renumberIncrement = Double.Parse(textBox_increment.Text);
                    findReplace.renumberPrefix = textBox_newPointPrefix.Text;
                    findReplace.renumberSuffix = textBox_newPointSuffix.Text;
                    findReplace.renumberPoints = true;
                }
            }
            else
            {
                // Clearing the flag matters because the view model persists between clicks and may
                // still hold true from an earlier run.
                findReplace.renumberPoints = false;
            }

            statuslive = Status.REPLACEALL; // to signal things are running

            // Send to FindReplaceViewModel class to finish the work
            // "this" refers to current instance of FindReplaceUserControl to pass to FindReplace V.M. & allow reference back to this form
            findReplace.RunFindReplace(this);
            {
                // This block always runs once RunFindReplace returns, so the green message shows
                // whatever count_success the view model holds at that point.
                ChangeStatus("Find Replace Complete..." + findReplace.count_success.ToString() + " Objects Renamed", 2);
            }
        }

        private void button_expandOptions_Click(object sender, EventArgs e)
        {
            // The list's Visible property reads false while its parent group is hidden, so it
            // reflects whether the panel is currently expanded.
            if (checkedListBox_objectTypes.Visible == false)
            {
                AutoSize = true;
                OnResize(e);
                // 383 is tall enough to show the option groups, which reach down to y = 377 in the
                // designer layout.
                Size newsize = new Size(Width, 383);
                Size = newsize;
                ChangeStatus("Select Additional Options", 0);                

                button_expandOptions.Image = Resources.CYVOTOR_expandboxbutton_reverse;
                groupBox_objectTypes.Visible = true;
                groupBox_otheroptions.Visible = true;
                groupBox_pointOptions.Visible = true;
            }
            else 
            {
                AutoSize = true;
                OnResize(e);
                Size newsize = new Size(Width, 193);
                Size = newsize;                
                ChangeStatus("Expand for more options...", 0);

                button_expandOptions.Image = Resources.CYVOTOR_expandboxbutton;
                groupBox_objectTypes.Visible = false;
                groupBox_otheroptions.Visible = false;
                groupBox_pointOptions.Visible = false;                

            }
        }

        /// <summary>
        /// Wired to the "Select/Deselect All" box; every toggle overwrites any individual ticks the
        /// user made in the list.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox_selectDeselect.Checked == true)
            {
                for (int i = 0; i < checkedListBox_objectTypes.Items.Count; i++)
                {
                    checkedListBox_objectTypes.SetItemChecked(i, true);
                }
            }
            else 
            {
                for (int i = 0; i < checkedListBox_objectTypes.Items.Count; i++)
                {
                    checkedListBox_objectTypes.SetItemChecked(i, false);
                }
            }
        }

        // PICK OBJECTS BUTTON
        private void button_pickobjects_Click(object sender, EventArgs e)
        {
            // The view model prompts with this form passed in; a null result means nothing was
            // picked, so the mode falls back to Entire Drawing.
            findReplace.userSelection = findReplace.GetUserSelection("Select Objects to Find/Replace",this);
            if (findReplace.userSelection == null)
            {
                ChangeStatus("No Objects Selected!", 3);
                // Setting SelectedIndex from code does not raise SelectionChangeCommitted, so the
                // status set above is not overwritten.
                comboBox_selectionMode.SelectedIndex = 0;
            }
            else
            {
                ChangeStatus(findReplace.userSelection.Count + " Objects Selected", 1);
                comboBox_selectionMode.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// The prefix text box is only editable while its box is ticked; Replace All still copies
        /// its text whatever the state.
        /// </summary>
        private void checkBox_addPrefix_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox_addPrefix.Checked)
            {
                textBox_addPrefix.Enabled = true;
            }
            else
            {
                textBox_addPrefix.Enabled = false;
            }
        }

        private void checkBox_addSuffix_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox_addSuffix.Checked)
            {
                textBox_addSuffix.Enabled = true;
            }
            else
            {
                textBox_addSuffix.Enabled = false;
            }
        }

        #endregion


        #region USER FUNCTIONS

        // CHANGE THE STATUS MESSAGE BOX
        public void ChangeStatus(string msg,int colour)
        {
            label_result.Text = msg;
            if (colour == 1)
            {
                label_result.ForeColor = Color.FromArgb(0, 0, 255);
            }
            else if (colour == 2)
            {
                label_result.ForeColor = Color.FromArgb(0, 155, 0);
            }
            else if (colour == 3)
            {
                label_result.ForeColor = Color.FromArgb(255, 0, 0);
            }
            else
            {
                label_result.ForeColor = Color.FromArgb(40, 40, 40);
            }
        }
        
        #endregion

        /// <summary>
        /// SelectionChangeCommitted fires only on user choice; switching back to Entire Drawing
        /// leaves the current message unchanged.
        /// </summary>
        private void comboBox_selectionMode_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (comboBox_selectionMode.SelectedIndex == 1)
            {
                if (findReplace.userSelection == null)
                {
                    ChangeStatus("No Objects Selected!", 3);
                }
                else
                {
                    ChangeStatus(findReplace.userSelection.Count + " Objects Selected", 1);
                }
            }
        }

        private void checkBox_pointRenumbering_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox_pointRenumbering.Checked)
            {
                textBox_newPointPrefix.Enabled = true;
                textBox_startNumber.Enabled = true;
                textBox_increment.Enabled = true;
                // Each time the box is ticked the increment is reset to "1", so a value typed
                // earlier is replaced; the start number is left as it was.
                textBox_increment.Text = "1";
                textBox_newPointSuffix.Enabled = true;
            }
            else
            {
                textBox_newPointPrefix.Enabled = false;
                textBox_startNumber.Enabled = false;
                textBox_increment.Enabled = false;
                textBox_newPointSuffix.Enabled = false;
            }
        }

    }
}
