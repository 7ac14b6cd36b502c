/*
 * Extension methods that search an ASP.NET control tree depth-first for a control of type T,
 * optionally with a given ID, checking each control before its children. FindControl walks
 * children in collection order. FindLastControl walks the start control's direct children from
 * last to first and hands each child's subtree to FindControl. Every method returns null when
 * nothing matches or the start control is null.
 */
using System;
using System.Web.UI;

namespace SlamCms.Common
{
        public static class ControlExtensions
        {

            /// <summary>
            /// Example: for a panel holding text box A then text box B, this returns B while
            /// FindControl returns A. Only the top level is reversed: inside the chosen child the
            /// search follows FindControl's forward order, so a child holding two matches yields
            /// its first.
            /// </summary>
            public static T FindLastControl<T>(this Control control)
               where T : class
            {
               T foundControl = default(T);

               if (control != null)
               {
                  if (control is T)
                     foundControl = control as T;

                  if (foundControl == null)
                  {
                     // search children --------------------------
                     for (var index = control.Controls.Count - 1; index >= 0; index--)
                     {
                        foundControl = control.Controls[index].FindControl<T>();
                        if (foundControl != null)
                           break; 
                     }
                  }
               }

               return foundControl;
            }

            public static T FindLastControl<T>(this Control control, string id)
               where T : class
            {
               T foundControl = default(T);

               if (control != null)
               {
                  // A control with an ID is matched on that ID, and one without is matched on its
                  // UniqueID. The comparison is ordinal and case-sensitive, and both the name and
                  // the type must match. A control with the right ID but the wrong type is passed
                  // over, and its children are still searched.
                  if (((control.ID != null)
                     ? control.ID.Equals(id, StringComparison.Ordinal)
                     : control.UniqueID.Equals(id, StringComparison.Ordinal)) && control is T)
                     foundControl = control as T;

                  if (foundControl == null)
                  {
                     // search children --------------------------
                     for (int index = control.Controls.Count - 1; index >= 0; index--)
                     {
                        foundControl = control.Controls[index].FindControl<T>(id);
                        if (foundControl != null)
                           break;
                     }
                  }
               }

               return foundControl;
            }

            public static T FindControl<T>(this Control control)
               where T : class
            {
               T foundControl = default(T);

               if (control != null)
               {
                  if (control is T)
                     foundControl = control as T;

                  if (foundControl == null)
                  {
                     // search children --------------------------
                     foreach (Control child in control.Controls)
                     {
                        foundControl = child.FindControl<T>();
                        if (foundControl != null)
                           break;
                     }
                  }
               }

               return foundControl;
            }

            /// <summary>
            /// Returns the first control in pre-order, the start control included, whose name
            /// matches id and whose type is T. A null id matches nothing, because Equals(null) is
            /// false.
            /// </summary>
            public static T FindControl<T>(this Control control, string id)
               where T : class
            {
               T foundControl = default(T);

               if (control != null)
               {
                  if (((control.ID != null) 
                     ? control.ID.Equals(id, StringComparison.Ordinal) 
                     : control.UniqueID.Equals(id, StringComparison.Ordinal)) && control is T)
                     foundControl = control as T;

                  if (foundControl == null)
                  {
                     // search children --------------------------
                     foreach (Control child in control.Controls)
                     {
                        foundControl = child.FindControl<T>(id);
                        if (foundControl != null)
                           break;
                     }
                  }
               }

               return foundControl;
            }
        }
}
