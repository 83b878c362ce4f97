/*
 * Decides whether a filename's extension appears in a configured, semicolon-separated list of
 * image or video extensions. The static constructor reads both lists from application settings
 * once and lowercases them. IsValidType then picks a list by type and looks up the lowered
 * extension in it.
 */
using System;
using System.Configuration;
using System.IO;

namespace NorbeRa.Multimedia
{
    public static class FileTypeValidator
    {
        private static String s_validVideoTypes;
        private static String s_validImageTypes;

        static FileTypeValidator()
        {
            AppSettingsReader reader = new AppSettingsReader();

            s_validImageTypes = reader.GetValue("ValidImageTypes", typeof(String)) as String;
            if (s_validImageTypes != null)
            {
                s_validImageTypes = s_validImageTypes.ToLower();
            }

            s_validVideoTypes = reader.GetValue("ValidVideoTypes", typeof(String)) as String;
            if (s_validVideoTypes != null)
            {
                s_validVideoTypes = s_validVideoTypes.ToLower();
            }
        }

        public static Boolean IsValidType(MultimediaFileType type, String filename)
        {
            String validTypes = String.Empty;
            switch (type)
            {
                case MultimediaFileType.Image:
                    validTypes = s_validImageTypes;
                    break;

                case MultimediaFileType.Video:
                    validTypes = s_validVideoTypes;
                    break;
            }

            // Path.GetExtension keeps the leading dot, so list entries must include it. For
            // example, with ".jpg;.png" configured, "Photo.JPG" lowers to ".jpg", which is found
            // at index 0 and passes.
            return Array.IndexOf(validTypes.Split(';'), Path.GetExtension(filename.ToLower())) >= 0;
        }
    }
}
