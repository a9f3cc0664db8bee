/*
 * Keeps the partner list as a bindable collection and stores it in a plain text file, one value
 * per line. Save writes each kept partner as nine lines ending in a dash, first into a .bak file
 * and then copies that over the real file. Load reads the real file, or the .bak when the real
 * file is missing or empty, and rebuilds the list in the same field order. Load reads by position,
 * so the order of writes in Save and of reads in Load must change together.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;

namespace TurboCharger
{
    public class PartnerList : BindingList<Partner>
    {
        /// <summary>
        /// Written as the only line when the list is empty; Load stops reading as soon as it meets
        /// this text where a name is expected.
        /// </summary>
        private const string NO_PARTNER_MARKER = "<NO PARTNER>";

        /// <summary>
        /// Visszaadja a megadott nevű partnert, ha nincs ilyen, akkor null
        /// </summary>
        /// <param name="Name">Partner neve</param>
        /// <returns>Partner vagy null</returns>
        public Partner GetPartnerByName(string Name)
        {
            // A match that is not deleted is returned at once, while a deleted match is only
            // remembered, so it is returned just when no live partner has that name; with several
            // deleted matches the last one wins.
            Partner result = null;
            foreach (Partner P in this)
            {
                if (P.Name == Name)
                    if (!P.IsDeleted())
                        return P;
                    else
                        result = P;
            }
            // ha ideig eljutunk, akkor csak olyannal tert vissza aki torole van jelolve
            return result;
        }

        public void Save(string FileName)
        {
            string BackupFile = FileName + ".bak";
            // Writing goes to the backup first, so an exception while writing stops before the
            // copy and leaves the real file as it was.
            using (StreamWriter s = File.CreateText(BackupFile))
            {
                if (Count == 0)
                {
                    s.WriteLine(NO_PARTNER_MARKER);
                }
                else
                    foreach (Partner P in this)
                    {
                        // nem mentjuk el azokat amivel volt egy beazonosithatatlanul nevu partnerrel haromszori jelentkezes utan
                        if (P.Status != PartnerStatus.Removed && P.Status != PartnerStatus.AlreadyExists)
                        {
                            s.WriteLine(P.Name);
                            // An inactive address is saved as a single space, which Load reads
                            // back as blank and turns into ActiveIP false.
                            if (P.ActiveIP == false)
                                s.WriteLine(" ");
                            else
                                s.WriteLine(P.IP);
                            s.WriteLine(P.Port.ToString());
                            s.WriteLine(P.Status.ToString());
                            // The date is written with the current culture's format and read back
                            // with Convert.ToDateTime, so both sides rely on the same culture
                            // settings.
                            s.WriteLine(P.LastSeen.ToString());
                            s.WriteLine(P.ClientVersion);
                            s.WriteLine(P.UniqueID);
                            s.WriteLine(P.LastKnownIP);
                            // The dash closes each record; Load uses it to tell this nine-line
                            // layout from the older eight-line one.
                            s.WriteLine("-");
                        }
                    }
                s.Close();
            }
            // Overwrites the real file with the finished backup.
            File.Copy(BackupFile, FileName, true);
        }

        /// <summary>
        /// Counts a file as unusable only when it is missing or has zero length; a file holding
        /// just whitespace passes.
        /// </summary>
        private bool IsConfigFileCorrupt(string FileName)
        {
           if (!File.Exists(FileName))
              return true;
           string Content = File.ReadAllText(FileName);
           if (Content == null || Content.Length == 0)
              return true;
           return false;
        }

        public void Load(string FileName)
        {
            // Partners added before a failing line stay in the list when the exception is passed
            // on.
            this.Clear();
            string LoadFile = FileName;
            if (IsConfigFileCorrupt(FileName))
            {
              string BackupFile = FileName + ".bak";
              // With neither file usable the list is simply left empty.
              if (!File.Exists(BackupFile)) return;
                LoadFile = BackupFile;
            }
            try
            {
                using (StreamReader s = new StreamReader(LoadFile))
                {
                    try
                    {
                        while (!s.EndOfStream)
                        {
                            Partner P = new Partner();

                            P.Name = s.ReadLine();
                            if (P.Name == NO_PARTNER_MARKER)
                            {
                                return;
                            }

                            P.IP = s.ReadLine();

                            // A blank or space-only address line marks the partner as having no
                            // active address.
                            if (P.IP.Trim() == "")
                                P.ActiveIP = false;
                            else
                                P.ActiveIP = true;

                            // A non-numeric port line throws a FormatException, which ends the
                            // load and is passed to the caller.
                            P.Port = Convert.ToInt32(s.ReadLine());
                            P.Status = (PartnerStatus)Enum.Parse(typeof(PartnerStatus), s.ReadLine());
                            // A saved Online status is never kept; the partner starts as Offline.
                            if (P.Status == PartnerStatus.Online)
                                P.Status = PartnerStatus.Offline;
                            P.LastSeen = Convert.ToDateTime(s.ReadLine());


                            P.ClientVersion = s.ReadLine();
                            P.UniqueID = s.ReadLine();
                            P.LastKnownIP = s.ReadLine();

                            // In the older layout there is no LastKnownIP line, so the line read
                            // here is already the closing dash, e.g. Name, IP, Port, Status,
                            // LastSeen, Version, ID, "-"; in the newer layout the dash still
                            // follows and is consumed by the extra read.
                            if (P.LastKnownIP == "-") // -> No known last ip in old file
                                P.LastKnownIP = "";
                            else
                                s.ReadLine();

                            if (P.Status == PartnerStatus.Online)
                                P.Status = PartnerStatus.Offline;

                            Add(P);
                        }
                    }
                    finally
                    {
                        s.Close();
                    }
                }

            }
            catch
            {
                // The caller learns that the file was not read whole, instead of taking part of
                // the list for all of it.
                throw;
            }
        }
    }
}
