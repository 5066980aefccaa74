/*
 * A dialog that lists the solution and project bindings held by BindingInfo and lets the user
 * bind, unbind or pick a branch and repository for the selected rows. The constructor only builds
 * the controls, so the list stays empty until BindingInfo is set and RefreshView is called. Each
 * button handler changes BindingInfo as soon as it is clicked and then rebuilds the whole list
 * from it. OK and Cancel only set the DialogResult and close the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// Shows the bindings of the solution and its projects and lets the user
    /// bind, unbind and choose the branch and repository of each.
    /// </summary>
    public class SSCMVSIPBindUnbindDialog : Form
    {
        /// <summary>
        /// The Bind, Unbind and Browse handlers use this without a null check, so it has to be set
        /// before those buttons can be clicked.
        /// </summary>
        private SSCMVSIPBindingInfo _bindingInfo = null;
        /// <summary>
        /// Optional. Without a cache, Browse stays disabled and Bind only binds rows that already
        /// have a repository.
        /// </summary>
        private SSCMVSIPCache _cache = null;

        private ListView _listView;
        private Button _buttonBind;
        private Button _buttonUnbind;
        private Button _buttonBrowse;
        private Button _buttonOK;
        private Button _buttonCancel;

        public SSCMVSIPBindUnbindDialog()
        {
            InitializeComponent();
        }

        #region Properties

        public SSCMVSIPBindingInfo BindingInfo
        {
            get { return _bindingInfo; }
            set { _bindingInfo = value; }
        }

        public SSCMVSIPCache Cache
        {
            get { return _cache; }
            set { _cache = value; }
        }

        #endregion

        /// <summary>
        /// Fills the list with the bindings, the solution first.
        /// </summary>
        public void RefreshView()
        {
            // BeginUpdate and EndUpdate stop the list from redrawing once per row while it is
            // rebuilt.
            _listView.BeginUpdate();
            _listView.Items.Clear();
            if (_bindingInfo != null)
            {
                foreach (SSCMVSIPProjectBinding binding in _bindingInfo.BindingList)
                {
                    ListViewItem item = new ListViewItem(binding.ShortName);
                    item.SubItems.Add(binding.Bound ? "Bound" : "Not bound");
                    item.SubItems.Add(binding.Branch);
                    item.SubItems.Add(binding.Repository);
                    item.SubItems.Add(binding.LocalPath);
                    // The Tag keeps the binding so that the button handlers can get it back from
                    // the selected rows.
                    item.Tag = binding;
                    if (binding.IsSolution)
                    {
                        // Insert(0) puts the solution at the top whatever its position in
                        // BindingList.
                        _listView.Items.Insert(0, item);
                    }
                    else
                    {
                        _listView.Items.Add(item);
                    }
                }
            }
            _listView.EndUpdate();
            // Clearing the items also clears the selection, so after each refresh all three
            // buttons stay disabled until the user selects a row again.
            UpdateButtonsEnabled();
        }

        private void UpdateButtonsEnabled()
        {
            bool selected = _listView.SelectedItems.Count > 0;
            _buttonBind.Enabled = selected;
            _buttonUnbind.Enabled = selected;
            // Browse reads SelectedItems[0] only, so it is enabled just for a single selection.
            _buttonBrowse.Enabled = _listView.SelectedItems.Count == 1 && _cache != null;
        }

        #region Event Handlers

        private void _buttonBind_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in _listView.SelectedItems)
            {
                SSCMVSIPProjectBinding binding = (SSCMVSIPProjectBinding)item.Tag;
                // The binding is passed by ref so the prompt can replace it, and its branch and
                // repository are then stored back in BindingInfo under its local path.
                if (String.IsNullOrEmpty(binding.Repository) && _cache != null)
                {
                    // nothing to bind to yet, ask for the branch and repository first
                    _cache.SetBranchRepositoryForBinding(Handle, ref binding);
                    _bindingInfo.SetBranchRepository(binding.LocalPath, binding.IsWorkingDirectory, binding.Branch, binding.Repository);
                }
                // If the user gave no repository, the row is left unbound rather than bound to an
                // empty repository.
                if (!String.IsNullOrEmpty(binding.Repository))
                {
                    _bindingInfo.Bind(binding.LocalPath);
                }
            }
            RefreshView();
        }

        private void _buttonUnbind_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in _listView.SelectedItems)
            {
                _bindingInfo.UnBind(((SSCMVSIPProjectBinding)item.Tag).LocalPath);
            }
            RefreshView();
        }

        private void _buttonBrowse_Click(object sender, EventArgs e)
        {
            // Index 0 relies on UpdateButtonsEnabled enabling Browse only when exactly one row is
            // selected and a cache is set.
            SSCMVSIPProjectBinding binding = (SSCMVSIPProjectBinding)_listView.SelectedItems[0].Tag;
            _cache.SetBranchRepositoryForBinding(Handle, ref binding);
            _bindingInfo.SetBranchRepository(binding.LocalPath, binding.IsWorkingDirectory, binding.Branch, binding.Repository);
            RefreshView();
        }

        #endregion

        #region Designer Generated Code

        /// <summary>
        /// Makes a 110 by 25 button anchored bottom-right. A null click handler suits OK and
        /// Cancel, which close the form through their DialogResult.
        /// </summary>
        private Button AddButton(string text, int left, int top, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.SetBounds(left, top, 110, 25);
            button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            if (click != null)
            {
                button.Click += click;
            }
            Controls.Add(button);
            return button;
        }

        /// <summary>
        /// The list view stretches with the form. Bind, Unbind and Browse are re-anchored
        /// bottom-left, and OK and Cancel stay bottom-right.
        /// </summary>
        private void InitializeComponent()
        {
            Text = "Bind/Unbind Settings";
            ClientSize = new Size(640, 330);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;

            PictureBox picture = new PictureBox();
            picture.Image = VSPackage.bindunbind;
            picture.SetBounds(12, 12, 16, 16);
            Controls.Add(picture);

            Label label = new Label();
            label.Text = "Bind the solution and its projects to Surround SCM branches and repositories:";
            label.SetBounds(36, 12, 590, 20);
            Controls.Add(label);

            _listView = new ListView();
            _listView.View = View.Details;
            _listView.FullRowSelect = true;
            _listView.HideSelection = false;
            _listView.Columns.Add("Name", 120);
            _listView.Columns.Add("Status", 80);
            _listView.Columns.Add("Branch", 100);
            _listView.Columns.Add("Repository", 150);
            _listView.Columns.Add("Local Path", 250);
            _listView.SetBounds(12, 36, 616, 240);
            _listView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _listView.SelectedIndexChanged += delegate(object sender, EventArgs e) { UpdateButtonsEnabled(); };
            Controls.Add(_listView);

            _buttonBind = AddButton("Bind", 12, 290, new EventHandler(_buttonBind_Click));
            _buttonBind.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            _buttonUnbind = AddButton("Unbind", 128, 290, new EventHandler(_buttonUnbind_Click));
            _buttonUnbind.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            _buttonBrowse = AddButton("Browse...", 244, 290, new EventHandler(_buttonBrowse_Click));
            _buttonBrowse.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

            _buttonOK = AddButton("OK", 402, 290, null);
            _buttonOK.DialogResult = DialogResult.OK;
            _buttonCancel = AddButton("Cancel", 518, 290, null);
            _buttonCancel.DialogResult = DialogResult.Cancel;
            AcceptButton = _buttonOK;
            CancelButton = _buttonCancel;
        }

        #endregion
    }
}
