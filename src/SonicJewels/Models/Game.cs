/*
 * Maps one row of the Games table through LINQ to SQL attributes, with the string Id as primary
 * key. Name, Slot, Extension, TotalPlayedTick and IsCheatActivated are non-null columns, while
 * LastPlayedTime and the three cheat code columns may hold null.
 */
namespace SonicJewels.Models
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    [Table(Name="Games")]
    public class Game
    {
       [Column(CanBeNull=false)]
       public string Name { get; set; }
        
       [Column(IsPrimaryKey=true)]
       public string Id { get; set; }
       
       [Column(CanBeNull=false)]
       public int Slot { get; set; }
        
       [Column(CanBeNull=false)]
       public string Extension { get; set; }

       [Column(CanBeNull=true)]
       public DateTime? LastPlayedTime { get; set; }

       [Column(CanBeNull = false)]
       public long TotalPlayedTick { get; set; }

       [Column(CanBeNull = false)]
       public bool IsCheatActivated { get; set; }

       [Column(CanBeNull = true)]
       public string CheatCode0 { get; set; }

       [Column(CanBeNull = true)]
       public string CheatCode1 { get; set; }

       [Column(CanBeNull = true)]
       public string CheatCode2 { get; set; }  
    }
}
