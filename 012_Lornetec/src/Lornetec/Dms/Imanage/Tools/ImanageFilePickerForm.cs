/*
 * Shows a fixed-size modal dialog, built entirely in code, that searches one iManage library
 * through the REST client and hands back the chosen results as file descriptors. The constructor
 * lays out a top search bar, a read-only results grid and a bottom OK/Cancel bar, then wires their
 * events. Enter in the term box or the Search button runs PerformSearch, which calls the client on
 * the UI thread, fills the grid and remembers the result array and library. OK or a double-click
 * runs AcceptSelection, which maps the selected grid rows back into that array by index and fills
 * SelectedFiles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using log4net;

namespace Lornetec.Dms.Imanage.Tools
{
    /// <summary>
    /// WinForms dialog that allows the user to search iManage for a document
    /// and select one or more results to open for comparison.
    /// </summary>
    internal sealed class ImanageFilePickerForm : Form
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImanageFilePickerForm));

        private readonly Rest.ImanageRestClient restClient;
        /// <summary>
        /// Passed unchanged to every search; the form never obtains or refreshes a token itself.
        /// </summary>
        private readonly string accessToken;
        private readonly string endpointUrl;
        private readonly string[] libraries;
        private readonly bool multiSelect;

        private readonly TextBox txtSearchTerm;
        private readonly ComboBox cboLibrary;
        private readonly Button btnSearch;
        private readonly DataGridView dgvResults;
        private readonly Button btnOk;
        private readonly Button btnCancel;
        private readonly Label lblStatus;

        /// <summary>
        /// Results of the last successful search, in the same order as the grid rows, so
        /// AcceptSelection can index it by row index. It starts empty, so accepting before any
        /// search selects nothing.
        /// </summary>
        private Rest.SearchResult[] currentResults = Array.Empty<Rest.SearchResult>();
        /// <summary>
        /// Library of the search that filled currentResults, kept separately from the combo box's
        /// current selection.
        /// </summary>
        private string currentLibrary = "";
        /// <summary>
        /// The same list instance is exposed through SelectedFiles. It is cleared and refilled on
        /// each accept, so callers should read it after the dialog closes.
        /// </summary>
        private readonly List<Adapters.ImanageFileDescriptor> selectedFiles = new();

        /// <summary>
        /// The documents the user selected. Empty if cancelled.
        /// </summary>
        public List<Adapters.ImanageFileDescriptor> SelectedFiles => selectedFiles;

        public ImanageFilePickerForm(
            Rest.ImanageRestClient restClient,
            string accessToken,
            string endpointUrl,
            string[] libraries,
            bool multiSelect)
        {
            this.restClient = restClient;
            this.accessToken = accessToken;
            this.endpointUrl = endpointUrl;
            this.libraries = libraries;
            this.multiSelect = multiSelect;

            Text = "Select iManage Document";
            Width = 800;
            Height = 550;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;

            // ── Search bar ──
            var searchPanel = new Panel { Dock = DockStyle.Top, Height = 40, Padding = new Padding(8, 8, 8, 0) };

            cboLibrary = new ComboBox
            {
                Width = 100,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(8, 8)
            };
            foreach (string lib in this.libraries)
            {
                cboLibrary.Items.Add(lib);
            }
            // With an empty libraries array nothing is selected, and PerformSearch then returns
            // without searching.
            if (cboLibrary.Items.Count > 0)
            {
                cboLibrary.SelectedIndex = 0;
            }

            txtSearchTerm = new TextBox
            {
                Location = new Point(116, 8),
                Width = 520
            };
            txtSearchTerm.PreviewKeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    e.IsInputKey = true;
                }
            };
            txtSearchTerm.KeyDown += TxtSearchTerm_KeyDown;

            btnSearch = new Button
            {
                Text = "Search",
                Location = new Point(644, 7),
                Width = 70
            };
            btnSearch.Click += BtnSearch_Click;

            searchPanel.Controls.AddRange(new Control[] { cboLibrary, txtSearchTerm, btnSearch });

            // ── Results grid ──
            dgvResults = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                SelectionMode = multiSelect
                    ? DataGridViewSelectionMode.FullRowSelect
                    : DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = multiSelect,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = SystemColors.Window,
                BorderStyle = BorderStyle.Fixed3D
            };
            dgvResults.CellDoubleClick += DgvResults_CellDoubleClick;

            // The column order here must match the order of the values passed to Rows.Add in
            // PerformSearch: name, number, version, type, author, modified.
            dgvResults.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Name", FillWeight = 40 });
            dgvResults.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Doc #", FillWeight = 10 });
            dgvResults.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Ver", FillWeight = 6 });
            dgvResults.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Type", FillWeight = 10 });
            dgvResults.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Author", FillWeight = 18 });
            dgvResults.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Modified", FillWeight = 16 });

            // ── Bottom bar ──
            var bottomPanel = new Panel { Dock = DockStyle.Bottom, Width = ClientSize.Width, Height = 44, Padding = new Padding(8) };

            lblStatus = new Label
            {
                Location = new Point(8, 14),
                AutoSize = true,
                Text = "Enter a search term to find documents."
            };

            btnOk = new Button
            {
                Text = "OK",
                Width = 80,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                DialogResult = DialogResult.OK
            };
            // Width is still the form's initial 800 here, so OK starts at x=600 and Cancel at
            // x=692. The right anchor keeps them at the right edge.
            btnOk.Location = new Point(Width - 200, 8);
            btnOk.Click += BtnOk_Click;

            btnCancel = new Button
            {
                Text = "Cancel",
                Width = 80,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                DialogResult = DialogResult.Cancel
            };
            btnCancel.Location = new Point(Width - 108, 8);

            bottomPanel.Controls.AddRange(new Control[] { lblStatus, btnOk, btnCancel });

            // Escape closes through CancelButton. Enter in the search box is kept from reaching
            // AcceptButton by the PreviewKeyDown and KeyDown handlers.
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            // The Fill grid is added before the docked panels so that, in WinForms docking order,
            // it takes only the space left between the top and bottom bars.
            Controls.Add(dgvResults);
            Controls.Add(searchPanel);
            Controls.Add(bottomPanel);
        }

        private void TxtSearchTerm_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Enter is marked as an input key in PreviewKeyDown so AcceptButton does not
                // trigger OK; suppressing the key press stops the text box from beeping.
                e.SuppressKeyPress = true;
                PerformSearch();
            }
        }

        private void BtnSearch_Click(object? sender, EventArgs e)
        {
            PerformSearch();
        }

        /// <summary>
        /// The event arguments are ignored; the current row selection decides what is accepted.
        /// This also applies to a header double-click, whose RowIndex is -1.
        /// </summary>
        private void DgvResults_CellDoubleClick(object? sender, DataGridViewCellEventArgs e)
        {
            // Double-click accepts
            AcceptSelection();
        }

        private void BtnOk_Click(object? sender, EventArgs e)
        {
            AcceptSelection();
        }

        private void PerformSearch()
        {
            // Trim never returns null, so this only skips blank or whitespace-only terms.
            string? searchTerm = txtSearchTerm.Text.Trim();
            if (string.IsNullOrEmpty(searchTerm))
            {
                return;
            }

            string? library = cboLibrary.SelectedItem?.ToString();
            if (string.IsNullOrEmpty(library))
            {
                return;
            }

            lblStatus.Text = "Searching...";
            btnSearch.Enabled = false;
            dgvResults.Rows.Clear();
            // DoEvents lets the "Searching..." label, the disabled button and the cleared grid
            // repaint before the synchronous REST call blocks the UI thread.
            Application.DoEvents();

            try
            {
                // A limit of 25 is passed to the client, and the status line reports however many
                // entries come back.
                ImanageResponse<Rest.SearchResult[]> response = restClient.SearchDocuments(
                    accessToken,
                    endpointUrl,
                    library,
                    searchTerm,
                    limit: 25);

                // Results and library are updated only on success. After a failure the grid is
                // empty while currentResults still holds the previous array, but with no rows
                // there is nothing to select.
                if (response is ImanageSuccess<Rest.SearchResult[]> success)
                {
                    currentResults = success.Result;
                    currentLibrary = library;

                    foreach (Rest.SearchResult result in currentResults)
                    {
                        // Values follow the column order. The name joins Name and Extension with a
                        // dot, so "Memo" and "docx" give "Memo.docx". The author falls back to the
                        // raw Author when the description is empty.
                        dgvResults.Rows.Add(
                            result.Name + "." + result.Extension,
                            result.DocumentNumber,
                            result.Version,
                            result.Extension.ToUpperInvariant(),
                            result.AuthorDescription.Length > 0 ? result.AuthorDescription : result.Author,
                            FormatDate(result.EditDate));
                    }

                    lblStatus.Text = $"{currentResults.Length} document(s) found.";
                }
                else if (response is ImanageFailure failure)
                {
                    lblStatus.Text = "Search failed: " + failure.ErrorMessage;
                    Log.Warn("iManage search failed: " + failure.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the search is shown in the status line rather than escaping
                // the event handler. The finally block re-enables Search in every case.
                lblStatus.Text = "Error: " + ex.Message;
                Log.Error("iManage file search failed.", ex);
            }
            finally
            {
                btnSearch.Enabled = true;
            }
        }

        private void AcceptSelection()
        {
            // Cleared first so that accepting more than once does not append duplicates.
            selectedFiles.Clear();

            // The library is the one used by the search that produced the results, so changing
            // the combo box after searching does not relabel them.
            string library = currentLibrary;

            foreach (DataGridViewRow row in dgvResults.SelectedRows)
            {
                // Only rows that have a matching entry in currentResults are turned into
                // descriptors.
                if (row.Index >= 0 && row.Index < currentResults.Length)
                {
                    Rest.SearchResult result = currentResults[row.Index];
                    selectedFiles.Add(Adapters.ImanageFileDescriptor.FromRestDocument(
                        result.Name + "." + result.Extension,
                        library,
                        result.DocumentNumber,
                        result.Version));
                }
            }

            if (selectedFiles.Count > 0)
            {
                // Setting DialogResult on a modal form closes it. This line only runs when at
                // least one row mapped to a result.
                DialogResult = DialogResult.OK;
            }
        }

        private static string FormatDate(string isoDate)
        {
            // Parsing uses the current culture. A parsed value is shown as yyyy-MM-dd HH:mm in
            // local time; any text that fails to parse, including an empty string, is shown
            // unchanged.
            if (DateTimeOffset.TryParse(isoDate, out DateTimeOffset dto))
            {
                return dto.LocalDateTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            }
            return isoDate;
        }
    }
}
