namespace DrariLin.Core.Util
{
    public class Text
    {
        private static readonly string[] VietnameseChars =
        {
            "aàáảãạăằắẳẵặâầấẩẫậ",
            "AÀÁẢÃẠĂẰẮẲẴẶÂẦẤẨẪẬ",
            "dđ", "DĐ",
            "eèéẻẽẹêềếểễệ",
            "EÈÉẺẼẸÊỀẾỂỄỆ",
            "iìíỉĩị", "IÌÍỈĨỊ",
            "oòóỏõọôồốổỗộơờớởỡợ",
            "OÒÓỎÕỌÔỒỐỔỖỘƠỜỚỞỠỢ",
            "uùúủũụưừứửữự",
            "UÙÚỦŨỤƯỪỨỬỮỰ",
            "yỳýỷỹỵ", "YỲÝỶỸỴ"
        };

        /// <summary>
        /// Writes a Vietnamese text without its marks, as the alias columns hold it: "Nguyễn Đức"
        /// gives "Nguyen Duc". Every other character stays as it is.
        /// </summary>
        public static string ReplaceChar(string text)
        {
            if (text == null)
            {
                return null;
            }
            foreach (var chars in VietnameseChars)
            {
                for (int i = 1; i < chars.Length; i++)
                {
                    text = text.Replace(chars[i], chars[0]);
                }
            }
            return text;
        }
    }
}
