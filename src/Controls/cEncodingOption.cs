/*
 * Holds five public integer counts, for black bits, white bits, their averages and an encoding
 * size, each starting at zero.
 */
using System.Windows.Forms;
using System.Drawing.Imaging;


namespace MelbeMex.Transport.CE.Gui.Controls
{
    public class cEncodingOption
    {
        #region Class Members

        public int iBlackBits = 0;
        public int iAverageBlack = 0;

        public int iWhiteBits = 0;
        public int iAverageWhite = 0;

        public int iEncodingSize = 0;

        #endregion
    }
}
