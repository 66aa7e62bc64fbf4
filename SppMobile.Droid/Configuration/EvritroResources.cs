/*
 * Builds a fixed Android-side table of named colors that shared Forms code looks up by key through
 * IResourceModule. All entries are filled once in the constructor, and the Resources property then
 * hands out that same dictionary. Semantic keys for buttons, text, panels and lists sit beside a
 * named palette, and many semantic entries repeat a palette hex value, so changing one shade means
 * editing every entry that carries it.
 */
namespace Evritro.Mobile.SppMobile.Droid
{
    using Xamarin.Essentials;
    using Xamarin.Forms;

    using Evritro.Mobile.Forms.Core.Interfaces;

    public class EvritroDroidResources : IResourceModule
    {
        private readonly ResourceDictionary _dictionary;

        /// <summary>
        /// Returns the same mutable instance on every call rather than a copy, so any change one
        /// consumer makes is seen by all the others.
        /// </summary>
        public ResourceDictionary Resources => _dictionary;

        public EvritroDroidResources()
        {
            // ResourceDictionary.Add throws when a key is already present, so each key below must
            // be unique or this constructor fails.
            _dictionary = new ResourceDictionary();

            // Holds the same value as EvritroCharcoal further down; each hex string is six-digit
            // RRGGBB with no alpha part, so every FromHex color here is fully opaque.
            _dictionary.Add("MainAppColor", Color.FromHex("52514F"));

            _dictionary.Add("ButtonColor", Color.White); // White
            _dictionary.Add("ButtonTextColor", Color.Black);  // Black
            _dictionary.Add("MainButtonIconColor", Color.FromHex("ffc300")); // Marigold

            _dictionary.Add("MainTextColor", Color.White); // White (on Charcoal backgrounds)
            _dictionary.Add("SecondaryTextColor", Color.White); // White (on Charcoal backgrounds)
            _dictionary.Add("ThirdTextColor", Color.White); // White (color of Secure Release Login Text)
            _dictionary.Add("PinColor", Color.Black); // Black (color of Admin Mode Pin)

            // Written as FromHex rather than Color.White, but both produce the same opaque white.
            _dictionary.Add("ButtonEnabledTextColor", Color.FromHex("FFFFFF")); // White
            // Shares its value with EvritroPumpkin.
            _dictionary.Add("ButtonDisabledTextColor", Color.FromHex("FFAA19")); // Pumpkin

            // This pair carries the same values as EvritroDaisy and EvritroLemon.
            _dictionary.Add("BackgroundStartColor", Color.FromHex("FFEB82")); // Daisy
            _dictionary.Add("BackgroundEndColor", Color.FromHex("FFDC32")); // Lemon

            _dictionary.Add("SecondaryButtonColor", Color.White); // White
            _dictionary.Add("SecondaryButtonTextColor", Color.FromHex("595959"));
            _dictionary.Add("SecondaryButtonIconColor", Color.FromHex("595959"));

            _dictionary.Add("ThirdButtonColor", Color.FromHex("FFDC32")); // Lemon
            // The icon color equals the button color of the line above, the same as in the Fourth
            // group.
            _dictionary.Add("ThirdButtonIconColor", Color.FromHex("FFDC32")); // Lemon
            _dictionary.Add("ThirdButtonTextColor", Color.Black);

            _dictionary.Add("FourthButtonColor", Color.FromHex("FFDC32")); // Lemon
            _dictionary.Add("FourthButtonIconColor", Color.FromHex("FFDC32")); // Lemon
            _dictionary.Add("FourthButtonTextColor", Color.Black);

            _dictionary.Add("BadgeColor", Color.White); // White

            _dictionary.Add("TextHighlightColor", Color.FromHex("ffc300")); // Marigold

            _dictionary.Add("DocumentCounterPanelColor", Color.FromHex("ffc300")); // Marigold
            _dictionary.Add("DocumentCounterPanelIconColor", Color.Black); // Black
            _dictionary.Add("DocumentCounterPanelTextColor", Color.Black); // Black

            _dictionary.Add("DocumentCounterPanelButtonColor", Color.White);
            _dictionary.Add("DocumentCounterPanelButtonTextColor", Color.Black);

            _dictionary.Add("JobListViewFrameLineColor", Color.FromHex("ffc300")); // Marigold

            // Evritro Colors
            _dictionary.Add("EvritroMarigold", Color.FromHex("ffc300"));
            // Color is a struct, so each Add stores its own value; changing a palette entry here
            // does not change any semantic key above that uses the same hex.
            _dictionary.Add("EvritroDarkCharcoal", Color.FromHex("41403E"));
            _dictionary.Add("EvritroCharcoal", Color.FromHex("52514F"));
            _dictionary.Add("EvritroGray", Color.FromHex("B1B7BB"));
            _dictionary.Add("EvritroRed", Color.FromHex("FF3B30"));
            _dictionary.Add("EvritroCherry", Color.FromHex("FF5F37"));
            _dictionary.Add("EvritroPumpkin", Color.FromHex("FFAA19"));
            _dictionary.Add("EvritroLemon", Color.FromHex("FFDC32"));
            _dictionary.Add("EvritroDaisy", Color.FromHex("FFEB82"));
            _dictionary.Add("EvritroLime", Color.FromHex("9BD246"));
            _dictionary.Add("EvritroSky", Color.FromHex("91DCE1"));

            // Colors for the List in print jobs
            _dictionary.Add("ListSelected", Color.FromHex("52514F")); // Charcoal
            // Pairs with ListSelected, whose value matches EvritroCharcoal.
            _dictionary.Add("ListSelectedText", Color.White); // White

            // Colors for Scan Documents
            _dictionary.Add("ScanDocumentsBackgroundColor", Color.FromHex("E6E7E9"));
            // Uses the EvritroCharcoal value for the text.
            _dictionary.Add("ScanDocumentsTextColor", Color.FromHex("52514F"));
        }
    }
}
