/*
 * Keeps an in-memory list of character entries in a WPF window. The entries are edited through a
 * form of fixed text boxes plus ten labelled custom fields, and are shown in a list box as
 * lowercased usernames. Button handlers add, update, open, delete and sort entries, and each
 * change to the list is followed by resetList so the list box follows the entries order. Entries
 * round-trip through an XML file with one user element per entry. Export fills placeholder tags in
 * an HTML template from the templates folder for each entry. currentId tracks which entry the form
 * was loaded from, and formChanged, set by the text-change handler, decides whether opening
 * another entry asks for confirmation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using Microsoft.Win32;

namespace WpfApplication2
{
    public partial class MainWindow : Window
    {
        public ObservableCollection<Field> Fields { get; set; }

        /// <summary>
        /// Index into entries of the entry last loaded into the form, or -1 when none; update
        /// writes back at this index, and delete and sort adjust it so it keeps pointing at the
        /// same entry.
        /// </summary>
        private int currentId = -1;
        /// <summary>
        /// Value boxes for the custom fields; the array length (10) sets how many field values each
        /// entry stores, saves and exports.
        /// </summary>
        public TextBox[] fields = new TextBox[10];
        /// <summary>
        /// Label boxes naming each custom field; they are shared by all entries rather than stored
        /// per entry, saved as the type attribute of every field element and restored from the file
        /// on load.
        /// </summary>
        public TextBox[] fieldName = new TextBox[10];
        public string currentFile = "Document";
        private bool formChanged = false;
        /// <summary>
        /// Lookups from the list box match the lowercased user text rather than the list position.
        /// </summary>
        private List<entry> entries = new List<entry>();

        public MainWindow()
        {
            InitializeComponent();
            // Wires the named boxes into arrays so loops can address them by index; the "a" boxes
            // hold values and the plain ones hold labels.
            fields[0] = boxField1a;
            fields[1] = boxField2a;
            fields[2] = boxField3a;
            fields[3] = boxField4a;
            fields[4] = boxField5a;
            fields[5] = boxField6a;
            fields[6] = boxField7a;
            fields[7] = boxField8a;
            fields[8] = boxField9a;
            fields[9] = boxField10a;
            fieldName[0] = boxField1;
            fieldName[1] = boxField2;
            fieldName[2] = boxField3;
            fieldName[3] = boxField4;
            fieldName[4] = boxField5;
            fieldName[5] = boxField6;
            fieldName[6] = boxField7;
            fieldName[7] = boxField8;
            fieldName[8] = boxField9;
            fieldName[9] = boxField10;
            templateList();
            // Cleared last so the freshly built window does not ask for confirmation on the first
            // open.
            formChanged = false;
        }

        /// <summary>
        /// Loads the selected entry into the form; the loop keeps the last entry whose lowercased
        /// user equals the selected text, and if none matches id stays 0.
        /// </summary>
        public void editor()
        {
            if (listUsers.SelectedIndex != -1)
            {
                int id = 0;
                for (int i = 0; i < entries.Count; i++)
                {
                    if (entries[i].user.ToLower() == listUsers.SelectedItem.ToString())
                        id = i;
                }
                boxName.Text = entries[id].name;
                boxUser.Text = entries[id].user;
                boxCanon.Text = entries[id].canon;
                boxBlurb.Text = entries[id].blurb;
                boxIcons.Text = entries[id].icons;
                // Copies stored field values into the value boxes by index; each entry holds
                // exactly fields.Length values.
                for (int i = 0; i < fields.Length; i++)
                    fields[i].Text = entries[id].fArray[i].Text;
                // cast is stored as the text "true" or "false"; any other text leaves the box
                // unchecked.
                if (entries[id].cast == "true")
                    checkCast.IsChecked = true;
                else
                    checkCast.IsChecked = false;
                // Records the loaded position so update replaces this entry in place; formChanged
                // is cleared after the text assignments so the loaded values do not count as
                // unsaved edits.
                currentId = id;
                resetList();
                formChanged = false;
            }
            else
            {
                MessageBox.Show("Nothing to edit.");
            }
        }

        /// <summary>
        /// Empties the form, the export output and the custom field values, but leaves the field
        /// labels as they are.
        /// </summary>
        public void clearForm()
        {
            boxName.Text = "";
            boxUser.Text = "";
            boxCanon.Text = "";
            checkCast.IsChecked = false;
            boxBlurb.Text = "";
            boxIcons.Text = "";
            boxOutput.Text = "";
            for (int i = 0; i < fields.Length; i++)
                fields[i].Text = "";
            // Rebinds currentId to the last entry whose lowercased user matches the list
            // selection, or -1 when nothing is selected; FindLastIndex also yields -1 when no
            // entry matches.
            currentId = listUsers.SelectedIndex == -1 ? -1 : entries.FindLastIndex(x => x.user.ToLower() == listUsers.SelectedItem.ToString());
            resetList();
            formChanged = false;
        }

        public void resetList()
        {
            // Rebuilding from entries in order also drops any search filter currently shown.
            listUsers.Items.Clear();
            for (int i = 0; i < entries.Count; i++)
                listUsers.Items.Add(entries[i].user.ToLower());
        }

        public void templateList()
        {
            // The folder is resolved against the current working directory; GetFiles throws if it
            // does not exist.
            DirectoryInfo dir = new DirectoryInfo("templates/");
            FileInfo[] files = dir.GetFiles("*.html");
            foreach (FileInfo file in files)
                listTemplates.Items.Add(file.Name);
        }

        /// <summary>
        /// Exact, case-sensitive comparison: "Bob" and "bob" count as different users here,
        /// although both appear as "bob" in the list.
        /// </summary>
        public bool userDouble(string user)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].user == user)
                    return true;
            }
            return false;
        }

        public bool boxChecker()
        {
            int empty = 0;
            // Backgrounds are reset first so boxes flagged by an earlier check lose their
            // highlight once filled.
            boxUser.Background = Brushes.White;
            boxCanon.Background = Brushes.White;
            boxName.Background = Brushes.White;
            if (boxUser.Text == "")
            {
                boxUser.Background = Brushes.LightGoldenrodYellow;
                empty++;
            }
            if (boxName.Text == "")
            {
                boxName.Background = Brushes.LightGoldenrodYellow;
                empty++;
            }
            if (boxCanon.Text == "")
            {
                boxCanon.Background = Brushes.LightGoldenrodYellow;
                empty++;
            }
            // All three boxes are checked before returning, so every missing one is highlighted;
            // text that is only whitespace counts as filled.
            return empty == 0;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The duplicate check runs before the required-field check, so a duplicate user is
            // reported first.
            if (userDouble(boxUser.Text))
            {
                MessageBox.Show("Error! Duplicate username.");
            }
            else if (!boxChecker())
            {
                MessageBox.Show("Required fields must be filled.");
            }
            else
            {
                string cast = "";
                if (checkCast.IsChecked == true)
                    cast = "true";
                else
                    cast = "false";
                entries.Add(new entry
                {
                    name = boxName.Text,
                    user = boxUser.Text,
                    canon = boxCanon.Text,
                    cast = cast,
                    blurb = boxBlurb.Text,
                    icons = boxIcons.Text
                });
                int index = entries.Count - 1;
                // Each entry gets new TextBox objects holding copies of the text, so later edits
                // in the form do not change stored values.
                entries[index].fArray = new TextBox[fields.Length];
                for (int i = 0; i < fields.Length; i++)
                {
                    entries[index].fArray[i] = new TextBox();
                    entries[index].fArray[i].Text = fields[i].Text;
                }
                // clearForm below recomputes currentId from the list selection, so this value
                // holds only until then.
                currentId = entries.Count - 1;
                resetList();
                clearForm();
                formChanged = false;
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            int id = currentId;
            // A duplicate is allowed when it is the entry's own unchanged user, so an entry can be
            // saved without renaming it.
            if (id != -1 && userDouble(boxUser.Text) && boxUser.Text != entries[id].user)
            {
                MessageBox.Show("Error! Username already in use.");
            }
            else if (entries.Count == 0)
            {
                MessageBox.Show("Error! No entries exist to be updated.");
            }
            else if (id == -1)
            {
                MessageBox.Show("Nothing to update.");
            }
            else if (!boxChecker())
            {
                MessageBox.Show("Required fields must be filled.");
            }
            else
            {
                // Removing and inserting at the same index keeps the entry's position in the list.
                entries.RemoveAt(id);
                string cast = "";
                if (checkCast.IsChecked == true)
                    cast = "true";
                else
                    cast = "false";
                entries.Insert(id, new entry
                {
                    name = boxName.Text,
                    user = boxUser.Text,
                    canon = boxCanon.Text,
                    cast = cast,
                    blurb = boxBlurb.Text,
                    icons = boxIcons.Text
                });
                entries[id].fArray = new TextBox[fields.Length];
                for (int i = 0; i < fields.Length; i++)
                {
                    entries[id].fArray[i] = new TextBox();
                    entries[id].fArray[i].Text = fields[i].Text;
                }
                resetList();
                formChanged = false;
            }
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // The prompt appears only when the form has unsaved edits; answering No leaves the
            // form as it is.
            if (formChanged)
            {
                if (MessageBox.Show("Current form info has not been added, proceed anyway?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    editor();
            }
            else
            {
                editor();
            }
        }

        public void btnClear_Click(object sender, RoutedEventArgs e)
        {
            clearForm();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (listUsers.SelectedIndex != -1 && entries.Count != 0)
            {
                // Removes the last entry whose lowercased user matches the selection, then shifts
                // currentId: with currentId 3, deleting index 1 makes it 2, deleting index 3 makes
                // it -1, and a later index leaves it unchanged.
                int id = entries.FindLastIndex(x => x.user.ToLower() == listUsers.SelectedItem.ToString());
                entries.RemoveAt(id);
                if (id < currentId)
                    currentId--;
                else if (id == currentId)
                    currentId = -1;
            }
            else
                MessageBox.Show("Nothing to delete.");
            // Runs in both branches, so the list is rebuilt even when nothing was deleted.
            resetList();
        }

        public void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Builds the whole document before showing the dialog; each user element holds
            // username, name, canon, cast, icons and blurb, then field1 to field10.
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("", "entries", ""));
            XmlElement root = doc.DocumentElement;
            XmlText text;
            for (int i = 0; i < entries.Count; i++)
            {
                XmlElement user = doc.CreateElement("", "user", "");

                XmlElement username = doc.CreateElement("", "username", "");
                text = doc.CreateTextNode(entries[i].user);
                username.AppendChild(text);
                user.AppendChild(username);

                XmlElement name = doc.CreateElement("", "name", "");
                text = doc.CreateTextNode(entries[i].name);
                name.AppendChild(text);
                user.AppendChild(name);

                XmlElement canon = doc.CreateElement("", "canon", "");
                text = doc.CreateTextNode(entries[i].canon);
                canon.AppendChild(text);
                user.AppendChild(canon);

                XmlElement cast = doc.CreateElement("", "cast", "");
                text = doc.CreateTextNode(entries[i].cast);
                cast.AppendChild(text);
                user.AppendChild(cast);

                XmlElement icons = doc.CreateElement("", "icons", "");
                text = doc.CreateTextNode(entries[i].icons);
                icons.AppendChild(text);
                user.AppendChild(icons);

                XmlElement blurb = doc.CreateElement("", "blurb", "");
                text = doc.CreateTextNode(entries[i].blurb);
                blurb.AppendChild(text);
                user.AppendChild(blurb);

                for (int j = 0; j < fields.Length; j++)
                {
                    XmlElement field = doc.CreateElement("", "field" + (1 + j), "");
                    text = doc.CreateTextNode(entries[i].fArray[j].Text);
                    // Every field element carries the current shared label as its type attribute,
                    // so all entries are saved with the same labels.
                    field.SetAttribute("type", "", fieldName[j].Text);
                    field.AppendChild(text);
                    user.AppendChild(field);
                }
                root.AppendChild(user);
                Console.WriteLine(doc.InnerXml);
            }

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = currentFile;
            dialog.DefaultExt = ".xml";
            dialog.Filter = "XML documents (.xml)|*.xml";
            // Cancelling discards the built document; currentFile is only the suggested name and
            // is not changed by saving.
            if (dialog.ShowDialog() == true)
            {
                doc.Save(dialog.FileName);
            }
        }

        public void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.FileName = currentFile;
            dialog.DefaultExt = ".xml";
            dialog.Filter = "XML documents (.xml)|*.xml";
            if (dialog.ShowDialog() == true)
            {
                string fileName = dialog.FileName;
                currentFile = fileName;
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources such as DTDs referenced by the file are not
                // fetched during load.
                doc.XmlResolver = null;
                doc.Load(fileName);
                // Clearing happens after Load, so a file that fails to parse leaves the current
                // list untouched.
                entries.Clear();
                resetList();
                XmlNodeList nodes = doc.SelectNodes("//entries");
                foreach (XmlNode node in nodes)
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        if (child.Name == "user")
                        {
                            // Each user element must contain all six children; a missing one makes
                            // SelectSingleNode return null and reading InnerText throws.
                            entries.Add(new entry
                            {
                                name = child.SelectSingleNode("name").InnerText,
                                user = child.SelectSingleNode("username").InnerText,
                                canon = child.SelectSingleNode("canon").InnerText,
                                cast = child.SelectSingleNode("cast").InnerText,
                                blurb = child.SelectSingleNode("blurb").InnerText,
                                icons = child.SelectSingleNode("icons").InnerText
                            });
                            // resetList after each add keeps the list box count equal to the
                            // entries count before the new add, so this equals the new entry's
                            // position: the first entry gets 0, the second 1.
                            int index = listUsers.Items.Count;
                            entries[index].fArray = new TextBox[fields.Length];
                            for (int i = 0; i < fields.Length; i++)
                            {
                                entries[index].fArray[i] = new TextBox();
                                entries[index].fArray[i].Text = child.SelectSingleNode("field" + (i + 1)).InnerText;
                                // Labels are overwritten for every user, so the type attributes of
                                // the last user in the file are the ones left.
                                fieldName[i].Text = child.SelectSingleNode("field" + (i + 1)).Attributes["type"].Value;
                            }
                            resetList();
                        }
                    }
                }
                clearForm();
                resetList();
            }
        }

        public void btnSort_Click(object sender, RoutedEventArgs e)
        {
            // Sorting runs only when one of the radio buttons is checked.
            if (radCanon.IsChecked == true || radName.IsChecked == true || radUser.IsChecked == true || radNo.IsChecked == true)
            {
                entry current = currentId != -1 ? entries[currentId] : null;
                entries.Sort((e1, e2) =>
                {
                    int result = -1;
                    // Entries whose cast compares greater come first, so "true" sorts before
                    // "false"; within the same cast the chosen key sorts ascending, and radNo
                    // leaves them as equal.
                    if (e2.cast.CompareTo(e1.cast) > 0)
                    {
                        result = 1;
                    }
                    else if (e2.cast == e1.cast)
                    {
                        if (radCanon.IsChecked == true)
                            result = e1.canon.CompareTo(e2.canon);
                        if (radName.IsChecked == true)
                            result = e1.name.CompareTo(e2.name);
                        if (radUser.IsChecked == true)
                            result = e1.user.CompareTo(e2.user);
                        if (radNo.IsChecked == true)
                            result = 0;
                    }
                    return result;
                });
                // The loaded entry is found again by reference so currentId follows it; with no
                // loaded entry, IndexOf(null) gives -1.
                currentId = entries.IndexOf(current);
            }
            resetList();
        }

        public void btnNew_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to start over? Unsaved changes will be lost.", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                entries.Clear();
                clearForm();
                for (int i = 0; i < fields.Length; i++)
                {
                    fields[i].Text = "";
                    // Restores the default labels Field1 to Field10.
                    fieldName[i].Text = "Field" + (i + 1);
                }
                // clearForm has already emptied the list box, so SelectedIndex here is -1.
                currentId = listUsers.SelectedIndex;
                resetList();
                currentFile = "Document";
                formChanged = false;
            }
        }

        public void btnExit_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to exit? Unsaved changes will be lost.", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Application.Current.Shutdown();
            }
        }

        public void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (listTemplates.SelectedIndex == -1)
            {
                MessageBox.Show("No template selected.");
                return;
            }

            string path = "templates\\" + listTemplates.SelectedItem.ToString();
            string[] output = new string[entries.Count];
            // There are 28 slots: eight fixed tags, the FIELDn label tags at 8 to 17, and the
            // FIELDnA value tags at 18 to 27.
            string[] tags = new string[28];
            tags[0] = "{{CHARACTER_NAME}}";
            tags[1] = "{{USERNAME}}";
            tags[2] = "{{CANON}}";
            tags[3] = "{{BLURB}}";
            tags[4] = "{{ICON1}}";
            tags[5] = "{{ICON2}}";
            tags[6] = "{{ICON3}}";
            tags[7] = "{{ICON4}}";
            for (int i = 0; i < fields.Length; i++)
            {
                tags[i + 8] = "{{FIELD" + (i + 1) + "}}";
                tags[i + 18] = "{{FIELD" + (i + 1) + "A}}";
            }

            // A missing template file ends the export with no message.
            if (!File.Exists(path))
                return;

            for (int t = 0; t < output.Length; t++)
            {
                string[] values = new string[tags.Length];
                // The icons text is split on commas across up to four tags; for example "a,b"
                // fills ICON1 and ICON2 and leaves ICON3 and ICON4 empty.
                string[] icons = entries[t].icons.Split(',');
                values[0] = entries[t].name;
                values[1] = entries[t].user;
                values[2] = entries[t].canon;
                values[3] = entries[t].blurb;
                values[4] = 0 < icons.Length ? icons[0] : "";
                values[5] = 1 < icons.Length ? icons[1] : "";
                values[6] = 2 < icons.Length ? icons[2] : "";
                values[7] = 3 < icons.Length ? icons[3] : "";
                for (int i = 0; i < fields.Length; i++)
                {
                    values[i + 8] = fieldName[i].Text;
                    values[i + 18] = entries[t].fArray[i].Text;
                }

                // Each entry's text is built into its own output slot, and boxOutput is rebuilt
                // from every slot at the end of each pass, so the last pass shows all entries
                // joined together.
                boxOutput.Text = "";
                using (StreamReader reader = new StreamReader(path))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        for (int y = 0; y < tags.Length; y++)
                        {
                            // Empty values skip replacement, so their tags stay as literal text in
                            // the output.
                            if (values[y] != "" && line.Contains(tags[y]))
                                line = line.Replace(tags[y], values[y]);
                        }
                        // Each template line is ended with a carriage return only.
                        output[t] = output[t] + line + "\r";
                    }
                }

                for (int y = 0; y < output.Length; y++)
                    boxOutput.Text = boxOutput.Text + output[y];
            }
        }

        private void textChangedEventHandler(object sender, TextChangedEventArgs args)
        {
            // Any text edit in a box wired to this handler marks the form as having unsaved
            // changes.
            formChanged = true;
        }

        private void boxSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            listUsers.Items.Clear();
            for (int i = 0; i < entries.Count; i++)
            {
                // The match is case-insensitive over user, name and canon; an empty search matches
                // every entry.
                string search = boxSearch.Text.ToLower();
                if (entries[i].user.ToLower().Contains(search) || entries[i].name.ToLower().Contains(search) || entries[i].canon.ToLower().Contains(search))
                    listUsers.Items.Add(entries[i].user.ToLower());
            }
        }

        public class Field
        {
            public string Name { get; set; }
            public int Length { get; set; }
            public bool Required { get; set; }
        }

        /// <summary>
        /// One stored entry; cast holds "true" or "false" as text, and fArray holds detached
        /// TextBoxes used only as holders for the custom field values.
        /// </summary>
        public class entry
        {
            public string name { get; set; }
            public string user { get; set; }
            public string canon { get; set; }
            public string cast { get; set; }
            public string blurb { get; set; }
            public string icons { get; set; }
            public TextBox[] fArray { get; set; }
        }
    }
}
