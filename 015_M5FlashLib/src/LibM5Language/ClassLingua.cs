/*
 * Loads a two-language translation table from an embedded text resource and looks up strings in it
 * for Windows Forms controls. LoadTable must run first: it splits the resource into lines, takes
 * each line starting with '#' as a chapter header and each following 'key;English;Chinese' line,
 * up to the next header, as an entry of that chapter. The GetTraduction overloads then resolve a
 * chapter name and a key, usually the control's Name, through _getTraduction, which picks the
 * column chosen by the static Language field. All state is static and shared, so reloading or
 * switching Language affects every later lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LibM5Language.My.Resources;
using System.Diagnostics;
using System.Windows.Forms;

namespace LibM5Language
    {
    /// <summary>
    /// nota:
    /// CIASCUN CAPITOLO SIA PREFERIBILMENTE RIPORTARLO NELL'ORDINALE IL CUI VOCI SONO IN QUEL CAPITOLO, IN MANIERA DA RIDURRE COMPLESSITà
    /// inoltre a parità di capitolo usare le stesse voci che in altri punti di progetto ci possano essere
    /// </summary>
    public class ClassLingua
        {
        /// <summary>
        /// Each value selects one column of an entry line: English the second field, Chinese the
        /// third.
        /// </summary>
        public enum enumLingua
            {
            English,
            Chinese
            }

        /// <summary>
        /// Read on every lookup, so changing it alters only texts fetched afterwards, not those
        /// already assigned to controls.
        /// </summary>
        public static enumLingua Language = enumLingua.English;
        /// <summary>
        /// Non-empty lines of the resource; chapter indice values point into this list, so it must
        /// stay unchanged between the header pass and the entry pass of LoadTable.
        /// </summary>
        static public List<string> RigheTabella = new List<string>();
        /// <summary>
        /// Replaced by LoadTable; empty until then, so every lookup returns null before loading.
        /// </summary>
        static public List<classCapitolo> Capitoli = new List<classCapitolo>();

        /// <summary>
        /// Confronta 2 stringhe in modo rigorosa ed esclusiva
        /// </summary>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <returns>vero se le stringhe sono identiche, falso se tra esse vi è anche una sola lettera diversa</returns>
        public static bool ConfrontaStringhe(string s1, string s2)
            {
            // Stays false if either string is null, because GetBytes throws ArgumentNullException
            // and the catch swallows it; two empty strings give zero-length arrays and compare
            // equal.
            bool ret = false;
            try
                {
                UTF7Encoding enc = new UTF7Encoding(); // supporta UTF al contrario di ASCII che non supporta simboli aggiunti

                //Attenzione: e cosi che si va a confrontare le stringhe riga per riga
                var bytes1 = enc.GetBytes(s1);
                var bytes2 = enc.GetBytes(s2);

                // Different byte lengths give false at once; otherwise bytes are compared one by
                // one, so the match is case-sensitive: 'Ok' and 'OK' differ at the second byte.
                if (bytes1 != null && bytes2 != null && bytes1.Length == bytes2.Length)
                    {
                    bool eguali = true;
                    for (int i = 0; i <= bytes1.Length - 1; i++)
                        {
                        if (bytes1[i] != bytes2[i])
                            {
                            eguali = false;
                            break;
                            }
                        }
                    ret = eguali;
                    }
                }
            catch (Exception ex)
                {
                }
            return ret;
            }

        /// <summary>
        /// Imposta come tooltip del controllo la traduzione nella lingua stabilita cercandola nella tabella
        /// </summary>
        /// <param name="NomeCapitolo"></param>
        /// <param name="tooltip"></param>
        /// <param name="ctrl"></param>
        /// <returns>sempre null</returns>
        public static string GetTraduction(string NomeCapitolo, ToolTip tooltip, Control ctrl)
            {
            try
                {
                string ret = "";

                // The control's Name is the entry key, so it must match a key in the chapter
                // exactly.
                ret = GetTraduction(NomeCapitolo, ctrl.Name);

                tooltip.SetToolTip(ctrl, ret);
                }
            catch (Exception ex)
                {
                }

            // Returns null in every case; the translation is only applied to the tooltip, and any
            // exception, such as from a null control, is swallowed.
            return null;
            }

        /// <summary>
        /// Same key rule as the tooltip overload, but the translation is passed with the control to
        /// Safe.Control.Text; returns null in every case.
        /// </summary>
        public static string GetTraduction(string NomeCapitolo, Control ctrl)
            {
            try
                {
                Safe.Control.Text(GetTraduction(NomeCapitolo, ctrl.Name), ctrl);
                }
            catch (Exception ex)
                {
                }

            return null;
            }

        public static string GetTraduction(string NomeCapitolo, ref GroupBox ctrl)
            {
            try
                {
                Safe.Control.Text(GetTraduction(NomeCapitolo, ctrl.Name), ctrl);
                }
            catch (Exception ex)
                {
                }

            return null;
            }

        /// <summary>
        /// Assigns Text directly, so when the lookup fails the item receives null after the
        /// not-found message.
        /// </summary>
        public static string GetTraduction(string NomeCapitolo, ref ToolStripMenuItem ctrl)
            {
            try
                {
                ctrl.Text = GetTraduction(NomeCapitolo, ctrl.Name);
                }
            catch (Exception ex)
                {
                }

            return null;
            }

        public static string GetTraduction(string NomeCapitolo, string Voce)
            {
            try
                {
                string text = _getTraduction(NomeCapitolo, Voce);

                // Null means the chapter or key is missing; a whitespace-only translation also
                // raises the message box, yet the value is still returned to the caller.
                if ((text == null) || (text.Trim() == ""))
                    {
                    System.Windows.Forms.MessageBox.Show("Not found " + NomeCapitolo + "." + Voce, "Language translation:", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }

                return text;
                }
            catch (Exception ex)
                {
                }

            return null;
            }

        private static string _getTraduction(string NomeCapitolo, string Voce)
            {
            try
                {
                // Linear search: first chapter whose name equals NomeCapitolo byte for byte, then
                // the first entry with that key inside it. Chapter names are stored with their
                // leading '#', so callers pass for example '#Main', not 'Main'.
                int index = -1;

                for (int i = 0; i <= Capitoli.Count - 1; i++)
                    {
                    if (ConfrontaStringhe(Capitoli[i].NomeCapitolo, NomeCapitolo))
                        {
                        index = i;
                        break;
                        }
                    }

                // A missing chapter or a missing key falls through to the final null return.
                if (index >= 0)
                    {
                    for (int i = 0; i <= Capitoli[index].ListaVoci.Count - 1; i++)
                        {
                        if (ConfrontaStringhe(Capitoli[index].ListaVoci[i].Voce, Voce))
                            {
                            switch (Language)
                                {
                                case enumLingua.English:
                                    return Capitoli[index].ListaVoci[i].English;


                                case enumLingua.Chinese:
                                    return Capitoli[index].ListaVoci[i].Chinese;
                                }
                            // Reached only for a Language value outside the two handled cases.
                            return null;
                            }
                        }
                    }
                }
            catch (Exception ex)
                {
                System.Windows.Forms.MessageBox.Show("GetTraduction error: \r\n\r\n" + ex.Message, "Debug", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }

            return null;
            }


        public static bool LoadTable()
            {
            try
                {
                ClassLingua.RigheTabella.Clear();

                // RemoveEmptyEntries drops blank lines, so positions in RigheTabella count only
                // non-empty lines, not resource line numbers.
                string[] TuttoIlTestoDaConvertire = LibM5Language.My.Resources.Resources.Software_reference.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string riga in TuttoIlTestoDaConvertire)
                    {
                    RigheTabella.Add(riga);
                    }


                Capitoli = new List<classCapitolo>();


                // First pass: record each header and its position; a repeated header is reported
                // and not added.
                for (int i = 0; i <= RigheTabella.Count - 1; i++)
                    {
                    if (RigheTabella[i].Trim().StartsWith("#"))
                        {
                        if (!Esiste(RigheTabella[i], Capitoli))
                            {
                            classCapitolo v = new classCapitolo();
                            // Only spaces are trimmed, so the stored name keeps the '#' and any
                            // other whitespace.
                            v.NomeCapitolo = RigheTabella[i].Trim(new char[] { ' ' });
                            v.indice = i;

                            Capitoli.Add(v);
                            }
                        else
                            {
                            System.Windows.Forms.MessageBox.Show("File lingue con capitolo doppio: \r\n\r\n" + RigheTabella[i], "Debug", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                            }
                        }
                    }

                if (Capitoli.Count > 0)
                    {
                    for (int i = 0; i <= Capitoli.Count - 1; i++)
                        {
                        // Second pass: a chapter's entries are the lines after its header up to
                        // the next line starting with '#'. Lines under a rejected duplicate header
                        // therefore belong to no chapter, since the previous chapter's scan stops
                        // at that header.
                        int start = Capitoli[i].indice + 1;

                        for (int j = start; j <= (RigheTabella.Count - 1); j++)
                            {
                            if (RigheTabella[j].Trim().StartsWith("#"))
                                {
                                break;
                                }

                            string[] linee = RigheTabella[j].Split(new char[] { ';' });

                            // Lines with fewer than three fields are skipped and fields past the
                            // third are ignored. Example: 'btnOk; "OK" ; "X"' gives key btnOk,
                            // English OK, Chinese X, because spaces are trimmed before quotes.
                            if (linee != null && linee.Length >= 3)
                                {
                                classCapitolo.classVoce voce = new classCapitolo.classVoce();

                                voce.Voce = linee[0].Trim(new char[] { ' ' });
                                voce.English = linee[1].Trim(new char[] { ' ' }).Trim(new char[] { '"' });
                                voce.Chinese = linee[2].Trim(new char[] { ' ' }).Trim(new char[] { '"' });

                                Capitoli[i].ListaVoci.Add(voce);
                                }
                            }
                        }

                    // True once at least one header exists, even if no entry line parsed; with no
                    // header the empty-file message is shown and false is returned.
                    return true;
                    }
                else
                    {
                    System.Windows.Forms.MessageBox.Show("File lingue vuoto ", "Debug", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
            catch (Exception ex)
                {
                System.Windows.Forms.MessageBox.Show("File lingue error: \r\n\r\n" + ex.Message, "Debug", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            return false;
            }

        /// <summary>
        /// Ordinary string equality against the names collected so far; the first match ends the
        /// search.
        /// </summary>
        static bool Esiste(string capitolo, List<classCapitolo> Capitoli)
            {
            try
                {
                for (int i = 0; i <= Capitoli.Count - 1; i++)
                    {
                    if (capitolo == Capitoli[i].NomeCapitolo)
                        {
                        return true;
                        }
                    }
                return false;
                }
            catch (Exception ex)
                {
                }
            return false;
            }

        /// <summary>
        /// One chapter: its header text, its entries in file order, and indice, the header's
        /// position in RigheTabella, which stays -1 until LoadTable sets it.
        /// </summary>
        public class classCapitolo
            {
            /// <summary>
            /// One entry line: the key and its two translations, each defaulting to an empty
            /// string.
            /// </summary>
            public class classVoce
                {
                public string Voce = "";
                public string English = "";
                public string Chinese = "";

                public classVoce()
                    {
                    }
                }


            public string NomeCapitolo = "";
            public List<classVoce> ListaVoci = new List<classVoce>();
            public int indice = -1;

            public classCapitolo()
                {
                }
            }
        }
    }
