/*
 * Loads CSV text from Resources and parses it into a string[row, column] grid. Text is split into
 * lines on '\n', then each line is split on commas outside double quotes, with "" inside quotes as
 * an escaped quote. FastSplit and FastSplitCSVLine share one static StringBuilder, and FastSplit
 * returns one static list that it clears on every call. A caller must therefore finish with a
 * returned list before splitting again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace Cat
{
    public class CSVReader : MonoBehaviour
    {
        // Simple file reads with no processing
        /// <summary>
        /// Read a CSV file into a string[width, height] 2D array
        /// </summary>
        static public string[,] ReadFile( string fileName )
        {
            // Stays null when the resource is missing; the error is logged and null is returned.
            string[,] grid = null;

            // fileName is a Resources path, loaded as a TextAsset.
            TextAsset data = Resources.Load( fileName ) as TextAsset;
            if( data == null )
                Debug.LogError( "Cannot read file " + fileName );
            if( data != null )
                grid = SplitCSVGrid( data.text );

            return grid;
        }


        /// <summary>
        /// Read a CSV file into a string with no processing
        /// </summary>
        static public string ReadFile_LoadOnly( string fileName )
        {
            TextAsset data = Resources.Load( fileName ) as TextAsset;
            if( data == null )
                Debug.LogError( "Cannot read file " + fileName );
            if( data != null )
                return data.text;

            // A missing file yields an empty string, not null.
            return string.Empty;
        }

        static public void DebugOutputGrid( string[,] grid )
        {
            string textOutput = "";
            // The first dimension is the row (y) and the second is the column (x), matching
            // SplitCSVGrid's output.
            for( int y = 0 ; y <= grid.GetUpperBound( 0 ) ; y++ )
            {
                // for each squar on that row
                for( int x = 0 ; x <= grid.GetUpperBound( 1 ) ; x++ )
                {
                    textOutput += grid[y, x];
                    textOutput += "|"; // just as a divider since some cells are empty
                }
                textOutput += "\n";
            }
            Debug.Log( textOutput );
        }
        /// <summary>
        /// Shared scratch buffers reused by every split call.
        /// </summary>
        private static StringBuilder splitStringBuilder = new StringBuilder();
        private static List<string> splitStringList = new List<string>();

        /// <summary>
        /// Splits a CSV file into a 2D string grid (first level is row, second is column).
        /// </summary>
        static public string[,] SplitCSVGrid( string csvText, int maxWidth = 0 )
        {

            // Needed to keep parsing correctly
            csvText = csvText + "\n";

            // Because of the appended newline, the last entry is always an empty string. For
            // example, "a,b\nc" gives ["a,b", "c", ""], so the grid gets one extra all-null row.
            List<string> lines = FastSplit( csvText, '\n' );

            // override maxwidth if specified
            int width = maxWidth;

            string[][] data = new string[lines.Count][];
            for( int i = 0 ; i < lines.Count ; i++ )
            {
                // With maxWidth 0, each row is parsed into 200 slots, and width shrinks to the
                // widest used length. Rows using 3 and 5 cells give a width of 5.
                FastSplitCSVLine( lines[i], maxWidth, ref data[i] );
                if( maxWidth == 0 ) width = Mathf.Max( width, UsedLength( data[i] ) );
            }

            // Actual number of lines in the file
            int numLines = lines.Count;

            string[,] outputGrid = new string[numLines, width];
            for( int y = 0 ; y < numLines ; y++ )
            {
                string[] row = data[y];
                if( row.Length == 0 ) continue;

                for( int x = 0 ; x < width ; x++ )
                {
                    // Cells past a row's content hold null, while empty fields between commas hold
                    // "".
                    outputGrid[y, x] = row[x];
                }
            }

            return outputGrid;
        }
        /// <summary>
        /// Counts up to the last non-null cell. A row of nulls, such as the trailing empty line,
        /// counts 0.
        /// </summary>
        private static int UsedLength( string[] row )
        {
            int n = row.Length;
            while( n > 0 && row[n - 1] == null ) n--;
            return n;
        }
        /// <summary>
        /// Width 0 means 200 columns. The passed row array is reused only when its length matches
        /// exactly; otherwise a new one is allocated.
        /// </summary>
        public static void FastSplitCSVLine( string line, int width, ref string[] row )
        {
            if( width == 0 ) width = 200;


            bool hasQuote = false;
            splitStringBuilder.Clear();
            if( row == null || row.Length != width ) row = new string[width];

            int i_outRow = 0;
            for( int i = 0 ; i < line.Length ; i++ )
            {
                char c = line[i];
                if( c == '"' )
                {
                    // Inside quotes, a doubled quote appends one quote and skips the second. So
                    // "a""b" reads as a"b.
                    if( hasQuote && i + 1 < line.Length && line[i + 1] == '"' )
                    {
                        splitStringBuilder.Append( c );
                        i++;
                        continue;
                    }
                    // Any other quote only toggles quoted mode; the quote character itself is
                    // never stored.
                    hasQuote = !hasQuote;
                    continue;
                }

                // split only if we aren't in a quote
                if( !hasQuote && c == ',' )
                {
                    row[i_outRow++] = ( splitStringBuilder ).ToString();
                    splitStringBuilder.Clear();

                    // Stops once width fields are filled, and the rest of the line is dropped.
                    if( i_outRow == width )
                        break;

                    continue;
                }

                splitStringBuilder.Append( c );
            }
            // The last field is stored only when non-empty. So "a,b," yields "a", "b", then nulls.
            if( splitStringBuilder.Length > 0 )
                row[i_outRow++] = ( splitStringBuilder ).ToString();
        }
        /// <summary>
        /// n separators give n+1 entries, because the final segment is always added, even when
        /// empty.
        /// </summary>
        public static List<string> FastSplit( string line, char separator )
        {
            splitStringBuilder.Clear();
            splitStringList.Clear();

            for( int i = 0 ; i < line.Length ; i++ )
            {
                char c = line[i];
                if( c == separator )
                {
                    splitStringList.Add( ( splitStringBuilder ).ToString() );
                    splitStringBuilder.Clear();
                    continue;
                }

                splitStringBuilder.Append( c );
            }

            splitStringList.Add( ( splitStringBuilder ).ToString() );
            return splitStringList;
        }
    }
}
