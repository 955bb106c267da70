/*
 * Pairs a theme name with an integer index. The constructor assigns both through the public
 * properties, which store and return the values unchecked, so a null name or any index is kept as
 * given.
 */
namespace ExportBurnerTabDll
{
    public class ThemeNames 
    {
        private string str_ThemeName;
        private int int_Index;

        public ThemeNames(string themeName, int index)
        {
            ThemeName = themeName;
            Index = index;
        }

        public string ThemeName
        {
            get
            {
                return str_ThemeName;
            }
            set
            {
                str_ThemeName = value;
            }
        }
        public int Index
        {
            get
            {
                return int_Index;
            }
            set
            {
                int_Index = value;
            }
        }
    }
}
