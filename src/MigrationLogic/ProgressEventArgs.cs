/*
 * Event data for ProgressDelegate handlers, carrying two integer percentages and a table name as
 * settable properties.
 */
using System;

namespace MigrationLogic
{
    public delegate void ProgressDelegate(object sender, ProgressEventArgs e);

    public class ProgressEventArgs : EventArgs
    {
        int overallpct;
        string currtbl;
        int tblpct;


        public int totalpct { get; set; }



        public string currenttable { get; set; }



        public int tablepct { get; set; }
    }
}
