/*
 * Keeps an operator action journal as a queue of records in memory and mirrors it to an XML file
 * in user- and assembly-scoped isolated storage. Load fills the queue from that file, or creates
 * the file if it is missing. Load also raises _lastIndex to the highest stored ID, so new records
 * continue the numbering. Every AddRecord trims the queue, stamps the record with the current time
 * and the user set by AuthorizedUser, then rewrites the whole file through Save. Save writes a
 * temporary file first and swaps it in only after the write succeeded, while ToString renders the
 * same queue as text lines.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Text;
using Melnoro.CfgFiles.Common;

namespace Melnoro.Model.Services.Audit
{
    public class Audit : IAudit
    {
        #region Constants
        /// <summary>
        /// Cap on queued records; AddRecord drops the oldest ones while the count exceeds it,
        /// before appending.
        /// </summary>
        const int    MaxRecords = 1000000;
        /// <summary>
        /// Journal file name in isolated storage; Save replaces it only by moving in a fully
        /// written copy.
        /// </summary>
        const string ISOLATED_FILE_NAME = "audit";
        /// <summary>
        /// Temporary file that Save writes first, so a failed write leaves the existing journal
        /// untouched.
        /// </summary>
        const string ISOLATED_FILE_NAME_NEW = "audit.new";
        /// <summary>
        /// Element and attribute names are shared by Save and Load, so changing one breaks reading
        /// of existing journals.
        /// </summary>
        const string NodeRoot = "Audit";
        const string NodeRecord = "Record";
        const string AttrID = "ID";
        const string AttrText = "Text";
        const string AttrUser = "User";
        const string AttrObj = "Obj";
        const string AttrTime = "Time";
        /// <summary>
        /// Pieces of a ToString line: an optional user in angle brackets after the timestamp, an
        /// optional object followed by a colon, then the text.
        /// </summary>
        const string TemplateUserName = " <{0}>";
        const string TemplateTimestampUserName = "{0}{1}:";
        const string TemplateObjectName = "{0}:";
        const string TemplateFullRecord = "{0} {1}";
        #endregion

        #region Private fields
        /// <summary>
        /// The oldest record sits at the head, so Dequeue removes the earliest entries.
        /// </summary>
        private readonly Queue<RecordAudit> _records;
        /// <summary>
        /// Highest ID seen so far; it is pre-incremented for each new record, so IDs keep rising
        /// across reloads.
        /// </summary>
        private int _lastIndex;

        /// <summary>
        /// Null until AuthorizedUser is called, so records made before that carry no user.
        /// </summary>
        private string _username;
        #endregion

        #region Constructor
        public Audit()
        {
            _lastIndex = 0;
            _records = new Queue<RecordAudit>();
        }

        /// <summary>
        /// Runs on the finalizer thread and records a closing entry, which also triggers a full
        /// Save.
        /// </summary>
        ~Audit()
        {
            AddRecord("Завершение программы", null);
        }
        #endregion

        /// <summary>
        /// Чтение журнала действий оператора из памяти
        /// </summary>
        public bool Load()
        {
            // Load appends to the current queue without clearing it, so calling it twice
            // duplicates records.
            var     storage = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
            if (!storage.FileExists(ISOLATED_FILE_NAME))
            {
                // With no journal yet, writing the current queue creates the file; Save's result
                // is ignored and Load still returns true.
                Save();
            }
            else
            {
                try
                {
                    RecordAudit record = default(RecordAudit);
                    using (var stream = storage.OpenFile(ISOLATED_FILE_NAME, FileMode.Open))
                    {
                        var doc = XDocument.Load(stream);
                        if (doc.Root != null)
                            foreach (var node in doc.Root.Elements(NodeRecord))
                            {
                                var nodeText = node.Attribute(AttrText);
                                // Records without a Text attribute are skipped entirely, and their
                                // ID does not affect _lastIndex.
                                if (nodeText == null) continue;
                                // A missing ID attribute makes the int conversion throw, which
                                // ends the load with false; records enqueued before it stay in the
                                // queue.
                                record.Index = (int) node.Attribute(AttrID);
                                record.Text = (string) nodeText;
                                // Object and user come back as null when the attribute is missing,
                                // since Save omits blank values.
                                record.Object = (string) node.Attribute(AttrObj);
                                record.Username = (string) node.Attribute(AttrUser);
                                record.Timestamp = ((string) node.Attribute(AttrTime)).ParseDateTime();
                                _records.Enqueue(record);
                                // Example: IDs 3, 7, 5 leave _lastIndex at 7, so the next
                                // AddRecord gets ID 8.
                                if (_lastIndex < record.Index)
                                {
                                    _lastIndex = record.Index;
                                }
                            }
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            
            return true;
        }

        public void AddRecord(string text, string @object = null)
        {
            // Trimming runs before the enqueue and only while the count exceeds MaxRecords.
            while (_records.Count > MaxRecords)
            {
                _records.Dequeue();
            }
            _records.Enqueue(new RecordAudit {Index = ++_lastIndex, 
                                              Text = text,

                                              Timestamp = DateTime.Now,

                                              Username = _username,
                                              Object = @object});

            // Each record rewrites the whole file; a failed Save goes unreported and the record
            // stays only in memory.
            Save();
        }
        public IEnumerable<RecordAudit> Records()
        {
            // Returns the live queue, not a snapshot: later records show up, and adding one during
            // enumeration makes the enumerator throw.
            return _records;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var record in _records)
            {
                var username = string.Empty;
                if (!string.IsNullOrEmpty(record.Username))
                {
                    // Example: user "op" gives " <op>", then "dd/MM/yyyy H:mm:ss.fff <op>:".
                    username += string.Format(TemplateUserName, record.Username);
                }
                var timestamp = TimestampToString(record.Timestamp);
                var timestampUsername = string.Format(TemplateTimestampUserName, timestamp, username);
                var obj = string.Empty;
                if (!string.IsNullOrEmpty(record.Object))
                {
                    obj = string.Format(TemplateObjectName, record.Object);
                }
                // Example: object "Pump1", text "Start" and user "op" give "<timestamp> <op>:
                // Pump1: Start"; without an object the text follows the colon directly.
                var text = string.IsNullOrEmpty(obj) ? record.Text : string.Format(TemplateFullRecord, obj, record.Text);
                var fullRecord = string.Format(TemplateFullRecord, timestampUsername, text);
                sb.AppendLine(fullRecord);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Applies only to records added afterwards; existing records keep their user.
        /// </summary>
        public void AuthorizedUser(string username)
        {
            _username = username;
        }

        #region Private

        /// <summary>
        /// Сохраняет записи в изолированном хранилище
        /// </summary>
        private bool Save()
        {
            var storage = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);

            // A leftover temporary file from an earlier interrupted save is discarded first.
            if (storage.FileExists(ISOLATED_FILE_NAME_NEW))
                storage.DeleteFile(ISOLATED_FILE_NAME_NEW);

            var fileCreated = false;
            try
            {
                using (var fileStream = storage.CreateFile(ISOLATED_FILE_NAME_NEW))
                {
                    try
                    {
                        var root = new XElement(NodeRoot);
                        foreach (var record in _records)
                        {
                            // A null Text makes the XAttribute constructor throw, which abandons
                            // this save and keeps the old journal.
                            var element = new XElement(NodeRecord,
                                                       new XAttribute(AttrID, record.Index),
                                                       new XAttribute(AttrText, record.Text),
                                                       new XAttribute(AttrTime, TimestampToString(record.Timestamp)));
                            // Blank user and object are left out rather than written as empty
                            // attributes.
                            if (!string.IsNullOrWhiteSpace(record.Username))
                                element.Add(new XAttribute(AttrUser, record.Username));
                            if (!string.IsNullOrWhiteSpace(record.Object))
                                element.Add(new XAttribute(AttrObj, record.Object));
                            root.Add(element);
                        }
                        var doc = new XDocument(root);
                        doc.Save(fileStream);
                        // Set only after the document reached the stream, so a partial write
                        // counts as failure.
                        fileCreated = true;
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        fileStream.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
            try
            {
                // The old journal is deleted only once the complete new file exists; the new file
                // then takes its name.
                if (fileCreated)
                {
                    if (storage.FileExists(ISOLATED_FILE_NAME))
                        storage.DeleteFile(ISOLATED_FILE_NAME);

                    storage.MoveFile(ISOLATED_FILE_NAME_NEW, ISOLATED_FILE_NAME);
                }
                else
                {
                    // After a failed write, the incomplete temporary file is removed and the
                    // previous journal stays as it was.
                    storage.DeleteFile(ISOLATED_FILE_NAME_NEW);
                }
            }
            catch (Exception)
            {
                // A failure while swapping the files also makes Save return false.
                fileCreated = false;
            }
            // True only when the journal file has been replaced by the complete new one.
            return fileCreated;
        }

        /// <summary>
        /// The same format serves the file and ToString, so the stored Time attribute matches the
        /// displayed text.
        /// </summary>
        private string TimestampToString(DateTime dateTime)
        {
            // Hour is 24-hour (ParseDateTime reads it back with H), and separators are fixed, not culture-dependent.
            return dateTime.ToString("dd'/'MM'/'yyyy H':'mm':'ss'.'fff");
        }
        #endregion
    }
}
