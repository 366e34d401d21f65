namespace CORIOdiscover.Core.Device
{

    using System;
    using System.Text.RegularExpressions;

    using CORIOmaster.Core.Extensions;

    /// <summary>
    /// The properties are set only by FromFileName.
    /// </summary>
    public class FirmwareFileInfo
    {
        /// <summary>
        ///     Gets the designator (module) the update applies to 
        ///     e.g. m034, g012
        /// </summary>
        public string Designator { get; private set; }

        /// <summary>
        ///     Gets the Version to be update to e.g. 05.02
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        ///     Gets the prerelease stage of the update
        /// </summary>
        public String Stage { get; private set; }

        // we need to allow for alphanumeric minor versions in update filenames, but by int/converting we lose the zero prefixes for printing, so store this as well 
        private string MiniorVersion36 { get; set; }

        /// <summary>
        ///     Gets Variant - such as language code.
        /// </summary>
        public string VariantID { get; private set; }

        /// <summary>
        ///     Create  FirmwareFileInfo  from zipfile name
        /// </summary>
        /// <param name="line"></param>
        /// <returns>FirmwareFileInfo with cleaned module name</returns>
        /// <exception cref="CORIOUpdateException"></exception>
        public static FirmwareFileInfo FromFileName(string line)
        {
            // The name needs m, g or v, then three digits for the major, a stage of "_", p, f or
            // b, two alphanumeric minor characters and one variant character. Any text may follow
            // before ".zip". Case is ignored.
            var m = Regex.Match(line, @"(?<DESIGNATOR>[mgv])(?<MAJOR>[0-9][0-9][0-9])(?<STAGE>[_pfb])(?<MINOR>[a-z0-9][a-z0-9])(?<VARIANTID>.).*\.zip$",
                RegexOptions.IgnoreCase);
            if (m.Success)
            {
                // Leading zeros are dropped here, so "034" becomes 34.
                var major = Convert.ToInt32(m.Groups["MAJOR"].Value);
                var minor = m.Groups["MINOR"].Value.ToInt32Base36();
               
                return new FirmwareFileInfo
                    {
                        Designator = m.Groups["DESIGNATOR"].Value.ToUpperInvariant(), 
                        Version = new Version(major, minor),
                        Stage = m.Groups["STAGE"].Value.ToUpperInvariant(), 
                        VariantID = m.Groups["VARIANTID"].Value.ToUpperInvariant(), 
                        MiniorVersion36 = m.Groups["MINOR"].Value
                    };
            }

            // Thrown for any name the pattern does not match.
            throw new CORIOUpdateException("Invalid firmware filename");
        }

        /// <summary>
        /// reconstruct the filename, this is a file which has been passed the validation in <see cref="FromFileName"/>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // "m034_05e-a.zip" rebuilds as "M34_05E". The parts are upper-cased except the minor,
            // which is kept as written. The major has no leading zeros, and there is no trailing
            // text or ".zip".
            return $"{this.Designator}{this.Version.Major}{this.Stage}{this.MiniorVersion36}{this.VariantID}";
        }
    }
}
