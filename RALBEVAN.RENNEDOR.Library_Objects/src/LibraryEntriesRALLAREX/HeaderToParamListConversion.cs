/*
 * Reads two text exports into lookup tables. loadParamAddresses turns a parameter file into blocks
 * separated by blank lines: each block's Cell Name, Parameter Name, Parameter Address and
 * Parameter Data lines become a BaseParameter keyed by address, tagged with the current memory
 * page. A block that starts with the SECOND_PAGE_ENABLE sender line does not become a parameter;
 * its data sets the page given to the blocks after it. loadHeaderAddresses maps the numeric values
 * of "#define ..._ADDR" lines to their macro names, which GetHeaderName then looks up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntriesRALLAREX
{
    public class HeaderToParamListConversion
    {



        private void loadParamAddresses(string paramFile)
        {
            // This is an alias for the field, so clearing and adding below changes _parameterList
            // itself. A repeated address makes Add throw an ArgumentException.
            Dictionary<uint, BaseParameter> bpList = _parameterList;
            byte pageNumber = 1;
            // The marker is compared after trimming and upper-casing, so "sender    =
            // second_page_enable" matches, but "Sender = SECOND_PAGE_ENABLE" with different inner
            // spacing does not.
            string firstParameterCellName = "Sender    = SECOND_PAGE_ENABLE".Trim().ToUpper();

            StreamReader inFile = new StreamReader(paramFile);
            string fileLine = inFile.ReadLine();

            bpList.Clear();
            while (!inFile.EndOfStream && fileLine != null)
            {
                if (firstParameterCellName == fileLine.Trim().ToUpper())
                {
                    pageNumber = this.SetPageNumber(inFile);
                }
                else
                {
                    BaseParameter bP = processParameterFromStream(inFile, fileLine, pageNumber);
                    bpList.Add(bP.Address, bP);
                }

                // get the next line here
                do
                {
                    fileLine = inFile.ReadLine();
                }
                while (fileLine != null && string.IsNullOrWhiteSpace(fileLine));
            }
            inFile.Close();
        }


        /// <summary>
        /// Scans the marker block for its Parameter Data line and returns one more than the hex
        /// value in the second comma field of the line after it. For example, "0x00, 0x01" gives
        /// "01", which is 1, so the result is page 2. The result is 1 if a blank line or the end of
        /// the file comes first. 0xFF wraps to 0 under C#'s default unchecked conversion.
        /// </summary>
        private byte SetPageNumber(StreamReader fileReader)
        { 
            string fileLine;
            while ((fileLine = fileReader.ReadLine()) != null){
                if (string.IsNullOrWhiteSpace(fileLine))
                {
                    return 1;
                }
                // PadRight keeps Substring from throwing on lines shorter than the label, and the
                // prefix test ignores case.
                if (fileLine.PadRight("Parameter Data".Length).Substring(0,"Parameter Data".Length).ToUpper() == "Parameter Data".ToUpper())
                {
                    fileLine = fileReader.ReadLine();
                    string hexValue = fileLine.Split(',')[1].Split('x')[1];

                    // return the next page
                    return (byte)((byte.Parse(hexValue, System.Globalization.NumberStyles.HexNumber)) + 1);
                }
            }
            return 1;
        }

        /// <summary>
        /// Consumes one block, starting from its first line, until a blank line or the end of the
        /// file. Fields that are missing keep BaseParameter's defaults.
        /// </summary>
        private BaseParameter processParameterFromStream(StreamReader fileReader, string firstLine, byte pageNumber)
        {
            string fileLine = firstLine;
            BaseParameter bp = new BaseParameter();
            bp.PageNumber = pageNumber;
            while (!string.IsNullOrWhiteSpace(fileLine))
            {
                // process this line

                if (fileLine.PadRight("Cell Name".Length).Substring(0, "Cell Name".Length).ToUpper() == "Cell Name".ToUpper())
                {
                    // Only the text between the first and second '=' is kept, with its spaces
                    // untrimmed.
                    bp.CellName = fileLine.Split('=')[1];
                }

                else if (fileLine.PadRight("Parameter Name".Length).Substring(0, "Parameter Name".Length).ToUpper() == "Parameter Name".ToUpper())
                {
                    bp.ParameterName = fileLine.Split('=')[1];
                }

                else if (fileLine.PadRight("Parameter Address".Length).Substring(0, "Parameter Address".Length).ToUpper() == "Parameter Address".ToUpper())
                {
                    // Parses as decimal only, allowing surrounding spaces; a hex value such as
                    // "0x126D" throws a FormatException.
                    bp.Address = uint.Parse(fileLine.Split('=')[1]);
                }

                // data always comes last, and ends with a string.empty
                else if (fileLine.PadRight("Parameter Data".Length).Substring(0, "Parameter Data".Length).ToUpper() == "Parameter Data".ToUpper())
                {
                    // Data lines are joined with no separator. The loop leaves fileLine blank or
                    // null, which also ends the outer loop.
                    while ((fileLine = fileReader.ReadLine()) != null) 
                    {
                        if ((string.IsNullOrWhiteSpace(fileLine)))
                            break;
                        bp.Data += fileLine;
                    }
                }
                // No read happens after the terminating blank line, so the line that follows it is
                // not consumed here.
                if (!string.IsNullOrWhiteSpace(fileLine))
                    fileLine = fileReader.ReadLine();

            }
            return bp;
        }

        private string GetHeaderName(uint address)
        {
            // An address that is not in the map throws a KeyNotFoundException.
            return _dspBlockBaseAddresses[address];
        }
        private void loadHeaderAddresses(string filePath)
        {
            /*
                #define MOD_INVERT_INVERT4_INVERT1MOD_INVERT4_INVERT1_COUNT 1
                #define MOD_INVERT_INVERT4_INVERT1MOD_INVERT4_INVERT1_DEVICE SIGNALPATH_IC_2
                #define MOD_INVERT_INVERT4_INVERT1MOD_INVERT4_INVERT1_NAME "MOD_INVERT_INVERT4_INVERT1"
                #define MOD_INVERT_INVERT4_INVERT1MOD_INVERT4_INVERT1_TYPE adau145x_gain_invert
                #define MOD_INVERT_INVERT4_INVERT1_TOGGLE_ADDR 0x126D
             */
            _dspBlockBaseAddresses.Clear();
            StreamReader inFile = new StreamReader(filePath);
            string fileLine = "";
            while (!inFile.EndOfStream)
            {
                fileLine = inFile.ReadLine();

                // Only lines holding both "#define" and "_ADDR" are taken, so the _COUNT, _DEVICE,
                // _NAME and _TYPE lines in the example above are skipped.
                if (fileLine.IndexOf("#define") > -1 && fileLine.IndexOf("_ADDR") > -1)
                {
                    char[] delimiterChars = { ' ' };
                    // The split is on spaces only, so for "#define X_ADDR 0x126D" the name is
                    // token 1 and the value is token 2; tab-separated lines do not split this way.
                    string[] dataPacket = fileLine.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                    try
                    {                        
                        // A value with a "0x" prefix is read as hex, so 0x126D becomes key 4717;
                        // any other value is read as decimal. The catch drops lines with too few
                        // tokens, values that are not numbers and repeated addresses, so the first
                        // name seen for an address is kept.
                        _dspBlockBaseAddresses.Add(dataPacket[2].StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToUInt32(dataPacket[2], 16) : Convert.ToUInt32(dataPacket[2]), dataPacket[1]);
                    }
                    catch{}
                }
            }
        }


        /// <summary>
        /// Filled by loadParamAddresses and keyed by each parameter's Address.
        /// </summary>
        private Dictionary<uint, BaseParameter> _parameterList = new Dictionary<uint, BaseParameter>();

        /// <summary>
        /// Maps addresses to macro names; filled by loadHeaderAddresses and read by GetHeaderName.
        /// </summary>
        private Dictionary<uint, string> _dspBlockBaseAddresses = new Dictionary<uint, string>();

    }
}
