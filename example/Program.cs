/*
 * Prints the scan summary for this machine line by line, then a blank line, then the lines of the
 * checks that still need an update.
 */
using System;
using ThirdPartySoftwareDetector;

namespace Example
{
    class Program
    {
        static void Main()
        {
            foreach (string line in SoftwareDetectorHelper.GetScanSummaryToList())
                Console.WriteLine(line);
            Console.WriteLine();
            foreach (string line in SoftwareDetectorHelper.GetValidationFailedList())
                Console.WriteLine(line);
        }
    }
}
