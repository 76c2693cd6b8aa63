/*
 * Builds a short text from key presses read once per frame: letters (upper case with shift),
 * digits from the top row or keypad, period, minus, space and backspace. Update must be called
 * every frame. Characters past MaxLengte are dropped. MetCursor appends a blinking cursor.
 */
using GDF;
using Urho;

namespace GDF_shockwave
{
    public class TekstInvoer
    {
        public void Update()
        {
            bool shift = Game.Input.GetKey(Key.LShift) || Game.Input.GetKey(Key.RShift);
            // Relies on Key.A through Key.Z being consecutive values; Key.C maps to 'c', or 'C'
            // with shift.
            for (Key k = Key.A; k <= Key.Z; ++k)
                if (Game.Input.GetKeyPress(k))
                {
                    char c = (char)('a' + (k - Key.A));
                    Voeg(shift ? char.ToUpper(c) : c);
                }

            for (int i = 0; i <= 9; ++i)
                if (Game.Input.GetKeyPress(Key.N0 + i) || Game.Input.GetKeyPress(numpad[i]))
                    Voeg((char)('0' + i));

            if (Game.Input.GetKeyPress(Key.Period) || Game.Input.GetKeyPress(Key.KP_Period)) Voeg('.');
            if (Game.Input.GetKeyPress(Key.Minus) || Game.Input.GetKeyPress(Key.KP_Minus)) Voeg('-');
            if (Game.Input.GetKeyPress(Key.Space)) Voeg(' ');
            if (Game.Input.GetKeyPress(Key.Backspace) && Tekst.Length > 0)
                Tekst = Tekst.Substring(0, Tekst.Length - 1);
        }

        private void Voeg(char c) { if (Tekst.Length < MaxLengte) Tekst += c; }

        /// <summary>
        /// The cursor toggles every 20 frames: frames 0 to 19 show "_", 20 to 39 a space.
        /// </summary>
        public string MetCursor(int frame) => Tekst + (frame / 20 % 2 == 0 ? "_" : " ");

        private static readonly Key[] numpad = {
            Key.KP_0, Key.KP_1, Key.KP_2, Key.KP_3, Key.KP_4,
            Key.KP_5, Key.KP_6, Key.KP_7, Key.KP_8, Key.KP_9 };

        public string Tekst = "";
        public int MaxLengte = 16;
    }
}
