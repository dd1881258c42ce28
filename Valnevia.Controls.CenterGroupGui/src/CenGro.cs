/*
 * One selectable entry, with its integer key, its shown value and whether it is selected.
 */
namespace Valnevia.Controls.CenterGroupGui
{
 public  class CenGro
    {
     public int Key { get; set; }

     public object Value
     {
         get;
         set;
     }
     public bool IsSelected { get; set; }
        }
}
