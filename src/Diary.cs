/*
 * Holds one diary's fields; Extensions.LoadDiaryInfo fills every property but Contacts from the
 * diaries row whose id matches ID.
 */
using System;

namespace Stavebni_Denik
{
    public class Diary
    {
        public int ID { get; set; }
        public int OwnerID { get; set; }
        public DateTime Created { get; set; }
        public bool Closed { get; set; }
        public string Name { get; set; }
        public string Region { get; set; }
        public string Village { get; set; }
        public string Cadastral { get; set; }
        public string Contacts { get; set; }
    }
}
