/*
 * Copies a group of contact tables from one SQLite database into another, one method per table.
 * Each method gets the same pair of commands, logs a step, calls ClearTable on the target, then
 * sets the source command to a SELECT of fixed columns and the target command to a matching
 * parameterized INSERT. Rows are streamed from a reader on the source and inserted one at a time
 * inside a transaction on the target connection, which is committed once the reader runs out. The
 * two commands are shared between steps: every method overwrites their CommandText, so each step
 * must set its own text before running anything. Only the ABMultiValue copy reads minIosVersion,
 * where it decides whether the guid column is copied.
 */
using Mono.Data.Sqlite;
using BriviTec.SysLog;
using System.Drawing;
using System.Collections.Concurrent;

namespace GarbeVex
{
    public partial class DBCloneTool
    {
        /// <summary>
        /// Copies group membership rows column for column; minIosVersion is accepted for a uniform
        /// signature but not read here.
        /// </summary>
        private void TransferABGroupMembers(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABGroupMembers table");
            // ClearTable receives the shared target command, so the insert text is assigned only
            // after it returns; whatever text ClearTable leaves on the command is replaced before
            // the loop runs.
            ClearTable(targetCmd, "ABGroupMembers");
            sourceCmd.CommandText = @"SELECT UID, group_id, member_type, member_id FROM ABGroupMembers;";
            // The INSERT names its columns and uses named parameters, so the column order in the
            // target table does not matter, only that these four names exist there.
            targetCmd.CommandText = @"insert into ABGroupMembers(UID, group_id, member_type, member_id) 
                                                            values(@UID, @group_id, @member_type, @member_id )";
            // All inserts for this table run under one transaction on the target connection, so
            // the target writes them as one batch instead of committing row by row.
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                // The reader reads from the source connection while the target transaction is
                // open; the two databases are touched through different commands, so reading and
                // writing interleave row by row.
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // reader["UID"] returns the raw column value as an object, and a NULL
                        // column comes back as DBNull, which AddWithValue binds as SQL NULL, so
                        // nulls carry over unchanged.
                        targetCmd.Parameters.AddWithValue("@UID", reader["UID"]);
                        targetCmd.Parameters.AddWithValue("@group_id", reader["group_id"]);
                        targetCmd.Parameters.AddWithValue("@member_type", reader["member_type"]);
                        targetCmd.Parameters.AddWithValue("@member_id", reader["member_id"]);
                        // One INSERT runs per source row; an empty source table means the loop
                        // body never runs and the commit writes nothing.
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // Commit is reached only after the reader is exhausted; if an insert throws, the
                // using block disposes the transaction without committing, so this table's
                // inserted rows are not committed.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies group definitions; like the other single-version steps, it ignores minIosVersion.
        /// </summary>
        private void TransferABGroupTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABGroup table");
            ClearTable(targetCmd, "ABGroup");
            // ROWID is selected and inserted explicitly, so each group keeps its source row id
            // instead of getting one assigned by SQLite in the target.
            sourceCmd.CommandText = @"SELECT ROWID, Name, ExternalIdentifier, StoreID, ExternalModificationTag, ExternalRepresentation, ExternalUUID FROM ABGroup;";
            // Seven columns are listed here, and the SELECT, the INSERT and the seven bindings
            // below must name the same set, or the insert fails on a missing parameter or column.
            targetCmd.CommandText = @"insert into ABGroup(ROWID, Name, ExternalIdentifier, StoreID, ExternalModificationTag, ExternalRepresentation, ExternalUUID) 
                                                        values(@ROWID, @Name, @ExternalIdentifier, @StoreID, @ExternalModificationTag, @ExternalRepresentation, @ExternalUUID );";
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Binding ROWID from the reader is what keeps the source ids; dropping
                        // this line and the column from the INSERT would let SQLite choose new
                        // ids.
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@Name", reader["Name"]);
                        targetCmd.Parameters.AddWithValue("@ExternalIdentifier", reader["ExternalIdentifier"]);
                        targetCmd.Parameters.AddWithValue("@StoreID", reader["StoreID"]);
                        targetCmd.Parameters.AddWithValue("@ExternalModificationTag", reader["ExternalModificationTag"]);
                        targetCmd.Parameters.AddWithValue("@ExternalRepresentation", reader["ExternalRepresentation"]);
                        targetCmd.Parameters.AddWithValue("@ExternalUUID", reader["ExternalUUID"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies the key value table: a single column per row.
        /// </summary>
        private void TransferABMutiValueEntryKey(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABMutiValueEntryKey table");
            ClearTable(targetCmd, "ABMultiValueEntryKey");
            // Only value is selected and no ROWID is given on insert, so the target rows get row
            // ids chosen by SQLite rather than the source ids.
            sourceCmd.CommandText = @"SELECT value FROM ABMultiValueEntryKey;";
            targetCmd.CommandText = @"insert into ABMultiValueEntryKey(value) values(@value)";
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A single binding per row; the same parameter name is reused with each
                        // row's value.
                        targetCmd.Parameters.AddWithValue("@value", reader["value"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies the entry rows that sit under a parent id, three columns per row.
        /// </summary>
        private void TransferABMutiValueEntryTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABMutiValueEntry table");

            ClearTable(targetCmd, "ABMultiValueEntry");

            // parent_id is copied as a plain value, so its meaning in the target depends on the
            // referenced rows being copied with the same ids.
            sourceCmd.CommandText = @"SELECT parent_id, key, value FROM ABMultiValueEntry;";

            targetCmd.CommandText = @"insert into ABMultiValueEntry(parent_id, key, value) 
                                                                values(@parent_id, @key, @value )";
            // As in the other steps, the transaction spans the whole table copy, so a failure
            // partway leaves this table's inserts uncommitted.
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@parent_id", reader["parent_id"]);
                        targetCmd.Parameters.AddWithValue("@key", reader["key"]);
                        targetCmd.Parameters.AddWithValue("@value", reader["value"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies the label value table; like the entry key copy, it moves only the value column.
        /// </summary>
        private void TransferabMutiValueLabelTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact MutiValueLabel table");
            ClearTable(targetCmd, "ABMultiValueLabel");
            sourceCmd.CommandText = @"SELECT value FROM ABMultiValueLabel;";
            // No ROWID column is inserted, so the target assigns its own row ids to the copied
            // labels.
            targetCmd.CommandText = @"insert into ABMultiValueLabel(value) values(@value)";
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@value", reader["value"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies the multi-value rows, with a column set that depends on minIosVersion: a
        /// seven-column form that includes guid and a six-column form without it.
        /// </summary>
        private void TransferABMutiValueTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABMutiValue table");
            // The two SELECT texts differ only by the trailing guid column; each is paired with
            // the INSERT text of the same number below.
            string sourceCmdText1 = @"SELECT UID, record_id, property, identifier, label, value, guid FROM ABMultiValue;";
            string sourceCmdText2 = @"SELECT UID, record_id, property, identifier, label, value FROM ABMultiValue;";
            string targetCmdText1 = @"insert into ABMultiValue(UID, record_id, property, identifier, label, value, guid) 
                                                            values(@UID, @record_id, @property, @identifier, @label, @value, @guid)";
            // The six-column INSERT has no @guid placeholder, so it must be used with the
            // six-column SELECT and without a guid binding.
            string targetCmdText2 = @"insert into ABMultiValue(UID, record_id, property, identifier, label, value) 
                                                            values(@UID, @record_id, @property, @identifier, @label, @value)";

            // ClearTable runs before the version check, so the target table is cleared whichever
            // column set is chosen.
            ClearTable(targetCmd, "ABMultiValue");
            // With MIN_IOS7_VERSION or MIN_IOS8_VERSION, both commands get the seven-column text
            // that carries guid.
            if (minIosVersion == MIN_IOS7_VERSION || minIosVersion == MIN_IOS8_VERSION)
            {
                sourceCmd.CommandText = sourceCmdText1;
                targetCmd.CommandText = targetCmdText1;
            }
            // This is a separate if, not else-if, so both checks are evaluated; if minIosVersion
            // equals none of the three constants, neither branch runs and both commands keep the
            // text set by earlier code.
            if (minIosVersion == MIN_IOS6_VERSION)
            {
                sourceCmd.CommandText = sourceCmdText2;
                targetCmd.CommandText = targetCmdText2;
            }
            // The transaction and reader handling match the other steps; only the command texts
            // chosen above differ.
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // These six bindings are common to both column sets, so they run for every
                        // row whatever the version.
                        targetCmd.Parameters.AddWithValue("@UID", reader["UID"]);
                        targetCmd.Parameters.AddWithValue("@record_id", reader["record_id"]);
                        targetCmd.Parameters.AddWithValue("@property", reader["property"]);
                        targetCmd.Parameters.AddWithValue("@identifier", reader["identifier"]);
                        targetCmd.Parameters.AddWithValue("@label", reader["label"]);
                        targetCmd.Parameters.AddWithValue("@value", reader["value"]);
                        // guid is read only when minIosVersion equals MIN_IOS7_VERSION or the
                        // literal "8"; for MIN_IOS6_VERSION the reader has no guid column, and
                        // reader["guid"] would throw because the column is not in the result.
                        if (minIosVersion == MIN_IOS7_VERSION || minIosVersion =="8")
                        {
                            // In the seven-column path this supplies the value for the @guid
                            // placeholder in the INSERT.
                            targetCmd.Parameters.AddWithValue("@guid", reader["guid"]);
                        }
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies the basic change log rows: record, type and sequence number.
        /// </summary>
        private void TransferABPersonBasicChangesTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABPersonBasicChanges table");
            ClearTable(targetCmd, "ABPersonBasicChanges");
            // sequenceNumber is copied as stored, so the target keeps the source's sequence values
            // rather than assigning new ones.
            sourceCmd.CommandText = @"SELECT record, type, sequenceNumber FROM ABPersonBasicChanges;";
            targetCmd.CommandText = @"insert into ABPersonBasicChanges(record, type, sequenceNumber) values(@record, @type, @sequenceNumber )";
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                // Rows are inserted in the order the reader returns them; the SELECT has no ORDER
                // BY, so that order is whatever the source yields.
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@record", reader["record"]);
                        targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                        targetCmd.Parameters.AddWithValue("@sequenceNumber", reader["sequenceNumber"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies the change rows, including an Image column and external store fields.
        /// </summary>
        private void TransferABPersonChangesTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABPersonChanges table");
            ClearTable(targetCmd, "ABPersonChanges");
            // Image is bound from whatever object the reader returns for that column, so its value
            // is copied as is, without any decoding here.
            sourceCmd.CommandText = @"SELECT record, type, Image, ExternalIdentifier, StoreID FROM ABPersonChanges;";
            targetCmd.CommandText = @"insert into ABPersonChanges(record, type, Image, ExternalIdentifier, StoreID) values(@record, @type, @Image, @ExternalIdentifier, @StoreID )";
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@record", reader["record"]);
                        targetCmd.Parameters.AddWithValue("@type", reader["type"]);
                        // A NULL image comes back as DBNull and is stored as NULL in the target.
                        targetCmd.Parameters.AddWithValue("@Image", reader["Image"]);
                        targetCmd.Parameters.AddWithValue("@ExternalIdentifier", reader["ExternalIdentifier"]);
                        targetCmd.Parameters.AddWithValue("@StoreID", reader["StoreID"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies the content table of the person full-text index; the column names and the docid
        /// key follow the SQLite FTS layout of a content table.
        /// </summary>
        private void TransferABPersonFullTextSearch_ContentTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABPersonFullTextSearch_Content table");
            // The table name is passed in lower-case form here; SQLite table names are
            // case-insensitive, so this matches the name used in the SELECT and INSERT.
            ClearTable(targetCmd, "ABPersonFullTextSearch_content");

            // The SELECT lists docid plus c0First through c22Date, 24 columns in all, and the
            // INSERT and the bindings below must list the same 24 names.
            sourceCmd.CommandText = @"SELECT docid, c0First, c1Last, c2Middle, c3FirstPhonetic, c4MiddlePhonetic, c5LastPhonetic, c6Organization, c7Department, c8Note, c9Birthday, c10JobTitle, c11Nickname, c12Prefix, c13Suffix, c14DisplayName, c15Phone, c16Email, c17Address, c18SocialProfile, c19URL, c20RelatedNames, c21IM, c22Date FROM ABPersonFullTextSearch_content;";

            // The placeholders use the same names as the columns, which keeps each binding line a
            // direct pairing of reader column and parameter.
            targetCmd.CommandText = @"insert into ABPersonFullTextSearch_content(docid, c0First, c1Last, c2Middle, c3FirstPhonetic, c4MiddlePhonetic, c5LastPhonetic, c6Organization, c7Department, c8Note, c9Birthday, c10JobTitle, c11Nickname, c12Prefix, c13Suffix, c14DisplayName, c15Phone, c16Email, c17Address, c18SocialProfile, c19URL, c20RelatedNames, c21IM, c22Date)
                                        values(@docid, @c0First, @c1Last, @c2Middle, @c3FirstPhonetic, @c4MiddlePhonetic, @c5LastPhonetic, 
                                        @c6Organization, @c7Department, @c8Note, @c9Birthday, @c10JobTitle, @c11Nickname, @c12Prefix, @c13Suffix, @c14DisplayName, @c15Phone, @c16Email, 
                                        @c17Address, @c18SocialProfile, @c19URL, @c20RelatedNames, @c21IM, @c22Date)";
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // docid is copied explicitly so each content row keeps the id that the
                        // docsize rows copied in the docsize step refer to.
                        targetCmd.Parameters.AddWithValue("@docid", reader["docid"]);
                        targetCmd.Parameters.AddWithValue("@c0First", reader["c0First"]);
                        targetCmd.Parameters.AddWithValue("@c1Last", reader["c1Last"]);
                        targetCmd.Parameters.AddWithValue("@c2Middle", reader["c2Middle"]);
                        targetCmd.Parameters.AddWithValue("@c3FirstPhonetic", reader["c3FirstPhonetic"]);
                        targetCmd.Parameters.AddWithValue("@c4MiddlePhonetic", reader["c4MiddlePhonetic"]);
                        targetCmd.Parameters.AddWithValue("@c5LastPhonetic", reader["c5LastPhonetic"]);
                        targetCmd.Parameters.AddWithValue("@c6Organization", reader["c6Organization"]);
                        targetCmd.Parameters.AddWithValue("@c7Department", reader["c7Department"]);
                        targetCmd.Parameters.AddWithValue("@c8Note", reader["c8Note"]);
                        targetCmd.Parameters.AddWithValue("@c9Birthday", reader["c9Birthday"]);
                        targetCmd.Parameters.AddWithValue("@c10JobTitle", reader["c10JobTitle"]);
                        targetCmd.Parameters.AddWithValue("@c11Nickname", reader["c11Nickname"]);
                        targetCmd.Parameters.AddWithValue("@c12Prefix", reader["c12Prefix"]);
                        targetCmd.Parameters.AddWithValue("@c13Suffix", reader["c13Suffix"]);
                        targetCmd.Parameters.AddWithValue("@c14DisplayName", reader["c14DisplayName"]);
                        targetCmd.Parameters.AddWithValue("@c15Phone", reader["c15Phone"]);
                        targetCmd.Parameters.AddWithValue("@c16Email", reader["c16Email"]);
                        targetCmd.Parameters.AddWithValue("@c17Address", reader["c17Address"]);
                        targetCmd.Parameters.AddWithValue("@c18SocialProfile", reader["c18SocialProfile"]);
                        targetCmd.Parameters.AddWithValue("@c19URL", reader["c19URL"]);
                        targetCmd.Parameters.AddWithValue("@c20RelatedNames", reader["c20RelatedNames"]);
                        targetCmd.Parameters.AddWithValue("@c21IM", reader["c21IM"]);
                        // c22Date is the last of the 24 bindings; adding a column means changing
                        // the SELECT, the INSERT and this list together.
                        targetCmd.Parameters.AddWithValue("@c22Date", reader["c22Date"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // The whole content copy commits at once, so the content table is either fully
                // written or left uncommitted on failure.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies the per-document size rows of the full-text index, keyed by docid.
        /// </summary>
        private void TransferABPersonFullTextSearch_docsizeTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABPersonFullTextSearch_docsize table");
            ClearTable(targetCmd, "ABPersonFullTextSearch_docsize");
            // docid here pairs with the docid copied into the content table, so both steps carry
            // the same ids over.
            sourceCmd.CommandText = @"SELECT docid, size FROM ABPersonFullTextSearch_docsize;";
            targetCmd.CommandText = @"insert into ABPersonFullTextSearch_docsize(docid, size) values(@docid, @size )";
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@docid", reader["docid"]);
                        targetCmd.Parameters.AddWithValue("@size", reader["size"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies the segment directory of the full-text index: one row per segment with its level,
        /// index, block range and root.
        /// </summary>
        private void TransferABPersonFullTextSearch_segdirTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABPersonFullTextSearch_segdir table");
            ClearTable(targetCmd, "ABPersonFullTextSearch_segdir");
            // start_block, leaves_end_block and end_block are copied as numbers that point at
            // blockid values in the segments table, so the segments step has to keep its blockids
            // for these to stay valid.
            sourceCmd.CommandText = @"SELECT level, idx, start_block, leaves_end_block, end_block, root FROM ABPersonFullTextSearch_segdir;";
            targetCmd.CommandText = @"insert into ABPersonFullTextSearch_segdir(level, idx, start_block, leaves_end_block, end_block, root) values(@level, @idx, @start_block, @leaves_end_block, @end_block, @root )";
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@level", reader["level"]);
                        targetCmd.Parameters.AddWithValue("@idx", reader["idx"]);
                        targetCmd.Parameters.AddWithValue("@start_block", reader["start_block"]);
                        targetCmd.Parameters.AddWithValue("@leaves_end_block", reader["leaves_end_block"]);
                        targetCmd.Parameters.AddWithValue("@end_block", reader["end_block"]);
                        // root is passed through as read from the source without being interpreted
                        // here.
                        targetCmd.Parameters.AddWithValue("@root", reader["root"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies the raw index blocks, keeping each block's blockid so the segment directory's
        /// block numbers still point at them.
        /// </summary>
        private void TransferABPersonFullTextSearch_segmentsTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABPersonFullTextSearch_segments table");
            ClearTable(targetCmd, "ABPersonFullTextSearch_segments");
            sourceCmd.CommandText = @"SELECT blockid, block FROM ABPersonFullTextSearch_segments;";
            targetCmd.CommandText = @"insert into ABPersonFullTextSearch_segments(blockid, block) values(@blockid, @block )";
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@blockid", reader["blockid"]);
                        // block is copied as the object the reader returns, without being parsed
                        // here.
                        targetCmd.Parameters.AddWithValue("@block", reader["block"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies the index statistics rows, id and value pairs.
        /// </summary>
        private void TransferABPersonFullTextSearch_statTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABPersonFullTextSearch_stat table");
            ClearTable(targetCmd, "ABPersonFullTextSearch_stat");
            sourceCmd.CommandText = @"SELECT id, value FROM ABPersonFullTextSearch_stat;";
            // This INSERT gives the id explicitly, so the target keeps the source ids for these
            // rows.
            targetCmd.CommandText = @"insert into ABPersonFullTextSearch_stat(id, value) values(@id,@value)";
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@id", reader["id"]);
                        targetCmd.Parameters.AddWithValue("@value", reader["value"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies link rows that keep their source ROWID along with two person ids.
        /// </summary>
        private void TransferABPersonLinkTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABPersonLink table");
            ClearTable(targetCmd, "ABPersonLink");
            // ROWID is carried over explicitly, as in the group copy, so each link row keeps its
            // source id.
            sourceCmd.CommandText = @"SELECT ROWID, PreferredImagePersonID, PreferredNamePersonID FROM ABPersonLink;";
            targetCmd.CommandText = @"insert into ABPersonLink(ROWID, PreferredImagePersonID, PreferredNamePersonID) values(@ROWID, @PreferredImagePersonID, @PreferredNamePersonID )";
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@ROWID", reader["ROWID"]);
                        targetCmd.Parameters.AddWithValue("@PreferredImagePersonID", reader["PreferredImagePersonID"]);
                        targetCmd.Parameters.AddWithValue("@PreferredNamePersonID", reader["PreferredNamePersonID"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies the deletion records, each naming a record, property and identifier.
        /// </summary>
        private void TransferABPersonMutivalueDeletesTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABPersonMultiValueDeletes table");
            ClearTable(targetCmd, "ABPersonMultiValueDeletes");
            // The three columns are copied as values only; nothing here checks that the records
            // they name exist in the target.
            sourceCmd.CommandText = @"SELECT record_id, property_id, identifier FROM ABPersonMultiValueDeletes;";
            targetCmd.CommandText = @"insert into ABPersonMultiValueDeletes(record_id, property_id, identifier) values(@record_id, @property_id, @identifier )";
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@record_id", reader["record_id"]);
                        targetCmd.Parameters.AddWithValue("@property_id", reader["property_id"]);
                        targetCmd.Parameters.AddWithValue("@identifier", reader["identifier"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies the search key rows, keyed by person_id, with a general and a name-only key.
        /// </summary>
        private void TransferABPersonSearchKeyTable(SqliteCommand sourceCmd, SqliteCommand targetCmd, string minIosVersion)
        {
            LogMessager.WriteInfo("----Step----:Clone Contact ABPersonSearchKey table");
            ClearTable(targetCmd, "ABPersonSearchKey");
            // person_id is copied as is, so the target rows keep the same person references as the
            // source.
            sourceCmd.CommandText = @"SELECT person_id, SearchKey, NameOnlySearchKey FROM ABPersonSearchKey;";
            targetCmd.CommandText = @"insert into ABPersonSearchKey(person_id, SearchKey, NameOnlySearchKey) values(@person_id, @SearchKey, @NameOnlySearchKey )";
            using (var transaction = targetCmd.Connection.BeginTransaction())
            {
                using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        targetCmd.Parameters.AddWithValue("@person_id", reader["person_id"]);
                        targetCmd.Parameters.AddWithValue("@SearchKey", reader["SearchKey"]);
                        targetCmd.Parameters.AddWithValue("@NameOnlySearchKey", reader["NameOnlySearchKey"]);
                        targetCmd.ExecuteNonQuery();
                    }
                }
                // As in every step, committing after the loop makes this table's rows visible in
                // the target only once all of them are inserted.
                transaction.Commit();
            }
        }
    }
}
