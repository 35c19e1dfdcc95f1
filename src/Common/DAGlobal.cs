/*
 * Holds a shared PlayListType enumeration whose values start at 1; the class itself has no state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Media.Animation;

namespace DupeAway.Common
{
    public class DAGlobal
    {
        public enum PlayListType
        {
            All = 1,
            Duplicate = 2,
            Dead = 3,
            Other = 4
        }
        
        public DAGlobal()
        {
        }
    }
}
