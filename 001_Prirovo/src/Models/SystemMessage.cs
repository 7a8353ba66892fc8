/*
 * Pairs an action name with a numeric id.
 */
using System;
namespace Prirovo.Models
{
    public class SystemMessage
    {
        public  string  Action { get; set; }
        public  int  Id { get; set; }
      

    }
}
