/*
 * Writes time-stamped lines to one log file through a single static StreamWriter. The constructor
 * and Open both create the folder, close any earlier writer, then open the file for appending or
 * overwriting per the append flag, with AutoFlush on, and write a separator line with the current
 * time. Each logged message is prefixed with month/day and time to the millisecond. Close writes a
 * blank line and closes the writer, so logging needs Open before it can resume.
 */
using System;
using System.IO;

namespace ThirdPartySoftwareDetector
{
    public class LogWritter
    {
        /// <summary>
        /// Shared by every instance: a second constructor call or Open closes the earlier writer and
        /// replaces it, and any instance logs to whichever opened last.
        /// </summary>
        static StreamWriter logger;

        string path;
        int level;

        bool append;

        public LogWritter()
        {
            path = "C:\\K-FrameLog";
            level = 1;
            append = true;

            Directory.CreateDirectory( path );
            if ( logger != null ) logger.Close();
            logger = new StreamWriter( path + "\\ThirdPartySoftwareAuditor.log", append );
            logger.AutoFlush = true;
            logger.WriteLine( String.Format( "------------------------------ {0} ------------------------------", DateTime.Now.ToString() ) );
        }

        public string Path
        {
            get { return path; }
            // Changing Path or Append affects only the next Open; the writer already open keeps
            // its file.
            set { path = value; }
        }

        public int Level
        {
            get { return level; }
            set { level = value; }
        }

        public bool Append
        {
            get { return append; }
            set { append = value; }
        }

        public void LogInformation( string message )
        {
            logger.WriteLine( String.Format( "{0}> {1}", DateTime.Now.ToString( "MM/dd HH:mm:ss.fff" ), message ) );
        }

        public void LogException( Exception exception )
        {
            logger.WriteLine( String.Format( "{0}> {1}", DateTime.Now.ToString( "MM/dd HH:mm:ss.fff" ), exception.ToString() ) );
        }

        public void Open()
        {
            Directory.CreateDirectory( Path );
            if ( logger != null ) logger.Close();
            logger = new StreamWriter( Path + "\\ThirdPartySoftwareAuditor.log", Append );
            logger.AutoFlush = true;
            logger.WriteLine( String.Format( "------------------------------ {0} ------------------------------", DateTime.Now.ToString() ) );
        }

        public void Close()
        {
            // The static field still holds the closed writer, so a later Open closes it again
            // before replacing it.
            logger.WriteLine();
            logger.Flush();
            logger.Close();
        }
    }
}
