/*
 * Holds a sort setting: the name of what to sort by and whether the order is ascending or
 * descending.
 */
using System;
using System.ComponentModel;

namespace OneCommander
{
    public class cSorting
    {
        public String SortBy { get; set; }
        public ListSortDirection SortDirection { get; set; }
        
        public cSorting(String sortby,ListSortDirection sortdir)
        {
            SortBy = sortby;
            SortDirection = sortdir;
        }
    }
}
