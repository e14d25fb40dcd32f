/*
 * Event data that carries a single numeric percentage for file progress.
 */
using System;

namespace OneCommander
{
   public class FileProgressEventArgs:EventArgs
    {
        public double percentage;
    }
}
