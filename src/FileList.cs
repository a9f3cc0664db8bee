/*
 * Keeps the transfer queue as a bindable list of file items and renumbers each item's rank from
 * its position whenever the list changes. Lookups by name or ID prefer a matching item that is
 * neither aborted nor completed, and otherwise return the last aborted or completed match. Save
 * writes the queue as a fixed sequence of lines per record into FileName.bak and then copies it
 * over FileName. Load tries the main file, the .bak and the .backup copies in turn, and then
 * refreshes .backup from whichever file loaded. A temp-folder sweep deletes files that no queued
 * item's temp name points to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace TurboCharger
{
    public class FileList : BindingList<FileItem>
    {
        /// <summary>
        /// Every change, including each Add made while loading, rewrites Rank for all items as
        /// their 1-based position, so the first item gets rank 1. Ranks are set before listeners
        /// are notified, so they see the current numbers.
        /// </summary>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            for (int i = 0; i < Count; i++)
                this[i].Rank = (i + 1);

            base.OnListChanged(e);
        }

        /// <summary>
        /// Compares each file in the temp folder against every queued item's temp name, and deletes
        /// a file when nothing matches. Any exception, such as a locked file, ends the sweep and is
        /// logged, and the remaining files are left in place.
        /// </summary>
        public void ClearUnusedTempFiles()
        {
            try
            {
                DirectoryInfo di = new System.IO.DirectoryInfo(TCSettings.TempFolder);
                if (di == null || !di.Exists) return;

                FileInfo[] DirFiles = di.GetFiles();
                if (DirFiles == null) return;

                foreach (FileInfo FI in DirFiles)
                {
                    bool found = false;
                    foreach (FileItem Item in this)
                    {
                        // Doubled backslashes in the path are collapsed and the temp name's
                        // backslashes read as this system's separator before comparing, so a
                        // file only survives if its path matches a queued item's temp name
                        // exactly.
                        if (Item.GetTempFileName().Replace('\\', Path.DirectorySeparatorChar) == FI.FullName.Replace("\\\\", "\\"))
                        {
                            found = true;
                            break;
                        }
                    }

                    // A file is kept when any item in the list refers to it, whatever that item's
                    // status.
                    if (!found)
                        FI.Delete();
                }
            }
            catch (Exception Ex)
            {
                TCLogger.WriteError(Ex);
            }

        }

        /// <summary>
        /// Returns the first item with exactly this name that is neither aborted nor completed. If
        /// there is none, it returns the last aborted or completed match, or null. For example, [X
        /// completed, X active] returns the active item, and [X completed, X aborted] returns the
        /// aborted one.
        /// </summary>
        public FileItem GetFileByName(string Name)
        {
            FileItem TempItem = null;
            foreach (FileItem Item in this)
            {
                if (Item.FileName == Name)
                {
                    if (Item.Status != FileStatus.Aborted 
                        && Item.Status != FileStatus.Completed)

                        return Item;
                    else
                        TempItem = Item;
                }
            }
            return TempItem;
        }

        /// <summary>
        /// Uses the same preference as GetFileByName but skips uploading items entirely, so it only
        /// matches downloads.
        /// </summary>
        public FileItem GetDownloadFileByName(string Name)
        {
            FileItem TempItem = null;
            foreach (FileItem Item in this)
            {
                if (Item.FileName == Name && !Item.Uploading)
                {
                    if (Item.Status != FileStatus.Aborted
                        && Item.Status != FileStatus.Completed)

                        return Item;
                    else
                        TempItem = Item;
                }
            }
            return TempItem;
        }


        /// <summary>
        /// Uses the same preference as GetFileByName, matched on FileID instead of name.
        /// </summary>
        public FileItem GetFileByID(string FileID)
        {
            FileItem TempItem = null;
            foreach (FileItem Item in this)
            {
                if (Item.FileID == FileID)
                {
                    if (Item.Status != FileStatus.Aborted
                        && Item.Status != FileStatus.Completed)

                        return Item;
                    else
                        TempItem = Item;
                }
            }
            return TempItem;
        }

        /// <summary>
        /// Writing to the .bak file first and then copying it over means a failure while writing
        /// leaves the main file as it was. Aborted and Unknown items are dropped. A completed item
        /// is kept for ten days: one completed 12 days ago has CompletedOn+10 two days in the past,
        /// which is not later than now, so it is skipped.
        /// </summary>
        public void Save(string FileName)
        {
            string FileName2 = FileName + ".bak";
            using (StreamWriter SW = File.CreateText(FileName2))
            {
                foreach (FileItem Item in this)
                {
                    if (Item.Status != FileStatus.Aborted && Item.Status != FileStatus.Unknown)
                    {
                        // Vollständig übertragene aber länger als 10 Tage alte Dateien nicht speichern
                        if (Item.Status != FileStatus.Completed
                            || Item.CompletedOn.AddDays(10) > DateTime.Now)
                        {
                            SW.WriteLine(Item.FileID);
                            SW.WriteLine(Item.FileName);

                            // A missing partner is written as an empty line, so every record keeps
                            // the line count that LoadFile expects.
                            if (Item.Sender == null)
                                SW.WriteLine("");
                            else
                                SW.WriteLine(Item.Sender.Name);

                            SW.WriteLine(Item.SourcePath);

                            if (Item.Target == null)
                                SW.WriteLine("");
                            else
                                SW.WriteLine(Item.Target.Name);

                            SW.WriteLine(Item.Uploading.ToString());
                            SW.WriteLine(Item.Length.ToString());
                            SW.WriteLine(Item.LoadedSegments.ToString());

                            // Line breaks become "<br>" so the comment stays on one line; LoadFile
                            // turns them back into line breaks.
                            SW.WriteLine(Item.Comment.Replace(Environment.NewLine, "<br>"));

                            SW.WriteLine(Item.Status.ToString());


                            // Dates are written with the current culture's format and parsed by
                            // Convert.ToDateTime under the current culture, so the file reads back
                            // correctly only under the same culture.
                            SW.WriteLine(Item.ModifiedTime.ToString());
                            SW.WriteLine(Item.CompletedOn.ToString());
                            SW.WriteLine("-");

                        }
                    }
                }
                SW.Close();
            }
            File.Copy(FileName2, FileName, true);
        }

        /// <summary>
        /// Always clears the list first. If no candidate file exists, the list stays empty. If
        /// every attempt fails, the error is logged and the records read before the last failure
        /// remain in the list.
        /// </summary>
        public void Load(PartnerList Partners, string FileName)
        {
            this.Clear();

            string FileName1, FileName2, FileName3;
            FileName1 = FileName;
            FileName2 = FileName + ".bak";
            FileName3 = FileName + ".backup";

            try
            {
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                string DestVersion = version.ToString();

                if (System.IO.File.Exists(FileName) == false) // Dann nimm eine Sicherungsdatei:
                {
                    // When the main file is missing, the .bak left by an interrupted Save is tried
                    // first, with .backup as its fallback. When only .backup exists, every attempt
                    // reads that file.
                    if (System.IO.File.Exists(FileName2))
                    {
                        FileName1 = FileName2;
                        FileName2 = FileName3;
                    }
                    else if (System.IO.File.Exists(FileName3))
                    {
                        FileName1 = FileName3;
                        FileName2 = FileName3;
                    }
                    else
                        return;
                }
            }
            catch
            {
            }

            

            try
            {
                try
                {
                    LoadFile(Partners, FileName1);
                }
                catch
                {
                    try
                    {
                        // The list is cleared before each retry because a failed LoadFile keeps
                        // the records it had already added.
                        FileName1 = FileName2;
                        this.Clear();
                        LoadFile(Partners, FileName1);
                        TCLogger.WriteLine(1, "Queue file is corrupt. fall back to " + FileName1);
                    }
                    catch
                    {
                        FileName1 = FileName3;
                        this.Clear();
                        LoadFile(Partners, FileName1);
                        TCLogger.WriteLine(1, "Queue and bakcup file is corrupt. fall back to second backup " + FileName1);
                    }
                }

                // Copies the file that loaded to .backup, so .backup holds the last readable
                // queue. The copy is skipped when .backup itself was the file loaded.
                if (System.IO.File.Exists(FileName1) && FileName1 != FileName3)
                    System.IO.File.Copy(FileName1, FileName3, true);
            }
            catch (Exception Ex)
            {
                TCLogger.WriteError(Ex);
            }

        }

        /// <summary>
        /// Reads records in Save's field order until the end of the stream. A bad boolean, number,
        /// status or date throws, and the exception reaches Load, which then tries the next
        /// candidate file.
        /// </summary>
        private void LoadFile(PartnerList Partners, string FileName)
        {
            using (StreamReader SR = new StreamReader(FileName))
            {
                try
                {
                    while (SR.EndOfStream == false)
                    {
                        FileItem Item = new FileItem();
                        Item.FileID = SR.ReadLine();
                        Item.FileName = SR.ReadLine();

                        string SenderName = SR.ReadLine();
                        Item.Sender = Partners.GetPartnerByName(SenderName);

                        Item.SourcePath = SR.ReadLine();

                        string TargetName = SR.ReadLine();
                        Item.Target = Partners.GetPartnerByName(TargetName);

                        Item.Uploading = Convert.ToBoolean(SR.ReadLine());

                        Item.Length = Convert.ToInt64(SR.ReadLine());
                        string Segments = SR.ReadLine();
                        Item.LoadedSegments = new FileSegments(Segments);

                        Item.Comment = SR.ReadLine();
                        // Reverses the "<br>" encoding that Save applies.
                        Item.Comment = Item.Comment.Replace("<br>", Environment.NewLine);

                        // Records with no comment line have the status in its place; if the
                        // comment slot parses as a status and the next line is no status (a
                        // status begins with a letter), the comment is treated as empty and no
                        // further line is read.
                        if (Enum.IsDefined(typeof(FileStatus), Item.Comment) && !char.IsLetter((char)SR.Peek()))
                        {
                            Item.Status = (FileStatus)Enum.Parse(typeof(FileStatus), Item.Comment);
                            Item.Comment = "";
                        }
                        else
                        {
                            Item.Status = (FileStatus)Enum.Parse(typeof(FileStatus), SR.ReadLine());
                        }


                        // Both dates are optional. When the next line starts with the "-"
                        // separator, the field keeps its default, so a record ending "...Status",
                        // "-" still loads with both dates unset.
                        if (SR.Peek() != '-')
                            Item.ModifiedTime = Convert.ToDateTime(SR.ReadLine());

                        if (SR.Peek() != '-')
                            Item.CompletedOn = Convert.ToDateTime(SR.ReadLine());

                        // Consumes the separator line. Without one, the next record starts
                        // directly after the last date line.
                        if (SR.Peek() == '-')
                            SR.ReadLine();

                        this.Add(Item);
                    }
                }
                finally
                {
                    SR.Close();
                }

            }

        }

    }
}
