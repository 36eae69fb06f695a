/*
 * Row type for a SQLite table of recorded locations, holding a timestamp, coordinates, an address
 * string and a place memo.
 */
using System;
using SQLite;

namespace iPress.Models
{
    public class LocationRecord
    {
        /// <summary>
        /// SQLite assigns Id when a row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public DateTime Time { set; get; }
        public Double Latitude { set; get; }        // 緯度
        public Double Longitude { set; get; }       // 経度
        public string Position { set; get; }        // 住所
        public string Memo { set; get; }            //場所メモ
    }
}
