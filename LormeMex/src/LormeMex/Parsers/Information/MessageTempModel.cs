/*
 * Bundles one backup read's inputs as plain auto-properties: backup path, a decryption object with
 * encrypted and decrypted flags, a file record, a model flag and Day.
 */
using LormeMex.Parsers.Backup.Decryption;

namespace LormeMex.Parsers.Information
{
    public class MessageTempModel
    {
        public string BackupPath { get; set; }

        public AbstractDecription Decription { get; set; }

        public bool HasDecripted { get; set; }       

        public bool IsEncrypted { get; set; }
        
        public bool IsModel4 { get; set; }

        public LormeMex.Parsers.Backup.MBFileRecord MBRecord { get; set; }

        public int Day { get; set; }
    }
}
