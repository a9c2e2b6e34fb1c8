/*
 * Holds one note's fields as plain strings, including both dates and the content type, with no
 * parsing or defaults applied.
 */
namespace LormeMex.Parsers.Information.Model
{
  public  class LibNotesInfor
    {
        public string ID { get; set; }
        public string Content { get; set; }
        public string Subject { get; set; }
        public string Author { get; set; }
        public string CreateDate { get; set; }
        public string ModifiedDate { get; set; }
        public string ContentType { get; set; }
    }
}
