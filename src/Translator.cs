using System;
using System.Text;
using System.Windows.Forms;
using System.Resources;

namespace TurboCharger
{
    /// <summary>
    /// Replaces resource keys in control texts with text from the selected language's resources.
    /// </summary>
    internal static class Translator
    {
        public static void Translate(Form form)
        {
            // Céam címét nem tudjuk csak az ID-re keresni
            if (CanTranslate(form.Text))
                form.Text = Translate(form.Text);

            // Controlok fordítása
            Translate(form.Controls);
        }

        /// <summary>
        /// Fordítja egy tárolóban levő összes control szövegét
        /// </summary>
        private static void Translate(Control.ControlCollection list)
        {
            // Only direct children here. Deeper controls are reached only through the container
            // types handled in Translate(Control).
            foreach (Control ctr in list)
            {
                Translate(ctr);
            }
        }

        /// <summary>
        /// Fordítja egy control-on fellelhető összes szöveget ha olyan formában van (0;valami)
        /// </summary>
        public static void Translate(Control ctr)
        {
            // A caption-t fordítjuk
            if (CanTranslate(ctr.Text))
                ctr.Text = Translate(ctr.Text);

            // Speciális esetekben további szövegeket is fordítunk
            if (ctr is MenuStrip)
            {
                MenuStrip menu = (MenuStrip)ctr;
                // Top-level items and one level of drop-down items are translated; deeper
                // sub-menus are not visited.
                foreach (ToolStripItem tool in menu.Items)
                {
                    if (CanTranslate(tool.Text))
                        tool.Text = Translate(tool.Text);

                    // Only menu items have sub-items; separators, boxes and labels have none.
                    if (tool is ToolStripDropDownItem)
                        foreach (ToolStripItem subtool in ((ToolStripDropDownItem)tool).DropDownItems)
                        {
                            if (CanTranslate(subtool.Text))
                                subtool.Text = Translate(subtool.Text);
                        }
                }
            }
            if (ctr is DataGridView)
            {
                DataGridView dgv = (DataGridView)ctr;

                foreach (DataGridViewColumn col in dgv.Columns)
                {
                    if (CanTranslate(col.HeaderText))
                        col.HeaderText = Translate(col.HeaderText);
                }
            }
            // Only these container types are descended into.
            if (ctr is SplitContainer)
            {
                SplitContainer splitter = (SplitContainer)ctr;
                Translate(splitter.Panel1.Controls);
                Translate(splitter.Panel2.Controls);
            }
            if (ctr is GroupBox)
            {
                GroupBox groupbox = (GroupBox)ctr;
                Translate(groupbox.Controls);
            }
            // This also covers types derived from Panel, such as FlowLayoutPanel and
            // TableLayoutPanel.
            if (ctr is Panel)
            {
                Panel panel = (Panel)ctr;
                Translate(panel.Controls);
            }
        }

        /// <summary>
        /// Megvizsgálja, hogy egy szöveg fordítandó-e
        /// </summary>
        /// <param name="text">Bemenő szöveg</param>
        /// <returns>True: fordítandó, False: nem fordítandó</returns>
        private static bool CanTranslate(string text)
        {
            // A key must be longer than its 4-char prefix, so "TXT_" alone stays as it is. The
            // null check must come before Length, which the || short-circuit relies on.
            if (text == String.Empty
                || text == null
                || text.Length < 5)
                return false;

            // Normál textek prefixe: TXT_
            // Menü item-ek prefixe: MNU_
            // Üzenetek prefixe: MSG_
            // Címkék prefixe: LBL_
            // Gombok prefixe: BTN_
            string pref = text.Substring(0, 4);
            if (pref != "MNU_" && pref != "TXT_" && pref != "MSG_" && pref != "LBL_" && pref != "BTN_")
                return false;

            // Mindenképp fordítandó
            return true;
        }

        /// <summary>
        /// Lefordítja egy szöveget a megadott nyelvre. Ha a szöveg nem található, akkor angolul adja vissza!
        /// </summary>
        /// <param name="text">Bemenő szöveg</param>
        /// <returns>Kimenő szöveg</returns>
        public static string Translate(string text)
        {            
            // The lookup returns the input unchanged when no entry exists. Equality with the input
            // is the "not found" signal, and then English is tried.
            string res = Translate(text, TCSettings.Language);
            if (res != text)
                return res;

            return Translate(text, "EN");
        }

        /// <summary>
        /// Lefordítja egy szöveget a megadott formázási paraméterekkel. Ha a szöveg nem található, akkor angolul adja vissza!
        /// </summary>
        /// <param name="text">Bemenő szöveg</param>
        /// <param name="parameters">Formázási paraméterek</param>
        /// <returns>Kimenő szöveg</returns>
        public static string TranslateFormat(string text, params object[] parameters)
        {
            string temp = Translate(text);

            // The translated text supplies the {0}-style placeholders. A placeholder index beyond
            // the given parameters throws FormatException.
            return String.Format(temp, parameters);
        }


        /// <summary>
        /// Lefordítja egy szöveget a megadott nyelvre
        /// </summary>
        /// <param name="text">Bemenő szöveg</param>
        /// <param name="language">Nyelv</param>
        /// <returns>Kimenő szöveg</returns>
        private static string Translate(string text, string language)
        {
            string name = text;

            try
            {
                ResourceManager rm;
                // Only "HU" has its own resources; any other language uses the default resources.
                if (language == "HU")
                    rm = ResourceHU.ResourceManager;
                else
                    rm = Properties.Resources.ResourceManager;

                string resText = rm.GetString(name);
                if (resText == null)
                    return text;
                else
                    return resText;
            }
            catch
            {
                // Any lookup failure returns the key unchanged.
                return text;
            }
        }
    }
}
