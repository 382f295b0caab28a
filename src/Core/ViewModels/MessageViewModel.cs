using System;

namespace GroundSchool.Core.ViewModels
{
    /// <summary>A message of the vendor's message service.</summary>
    public class MessageViewModel
    {
        public int Id { get; set; }

        public string Title { get; set; }

        /// <summary>HTML.</summary>
        public string Body { get; set; }

        public DateTime Date { get; set; }

        /// <summary>0 normal, 1 high, 2 critical.</summary>
        public int Importance { get; set; }

        public bool IsCritical => Importance == 2;

        public bool IsHigh => Importance == 1;
    }
}
