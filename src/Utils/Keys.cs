/*
 * Holds virtual-key codes as compile-time constants. Key values fit in the low 16 bits, while
 * Shift, Control and Alt are single bits above them, so a key and its modifiers can be packed into
 * one number and split again with KeyCode and Modifiers. Several names share one value, so a
 * switch over these constants can't use two aliases as separate cases. Because they are const,
 * their values are copied into calling code when it compiles, so a changed value reaches other
 * assemblies only after they are rebuilt.
 */
using System;

namespace DorreZo.Utils
{
    /// <summary>Specifies constants that define virtual-key codes.</summary>
    public static class Keys
    {
        /// <summary>Used to mask virtual-key code bits for key-modifier values.</summary>
        public const int Modifiers = -65536;

        /// <summary>
        /// None and the mouse buttons occupy 0 to 6. Value 7 is unassigned, as are 11, 14, 15, 22
        /// and 26 further down.
        /// </summary>
        public const uint None = 0;
        public const uint LButton = 1;
        public const uint RButton = 2;
        public const uint Cancel = 3;
        public const uint MButton = 4;
        public const uint XButton1 = 5;
        public const uint XButton2 = 6;
        public const uint Back = 8;
        public const uint Tab = 9;
        public const uint LineFeed = 10;
        public const uint Clear = 12;
        public const uint Return = 13;
        /// <summary>
        /// Enter repeats Return's 13; these are plain uint values, so code can't tell which alias
        /// was used.
        /// </summary>
        public const uint Enter = 13;
        public const uint ShiftKey = 16;
        public const uint ControlKey = 17;
        public const uint Menu = 18;
        public const uint Pause = 19;
        public const uint Capital = 20;
        /// <summary>
        /// Aliases continue throughout: Capital and CapsLock are both 20, and three names share 21.
        /// </summary>
        public const uint CapsLock = 20;
        public const uint KanaMode = 21;
        public const uint HanguelMode = 21;
        public const uint HangulMode = 21;
        public const uint JunjaMode = 23;
        public const uint FinalMode = 24;
        public const uint HanjaMode = 25;
        public const uint KanjiMode = 25;
        public const uint Escape = 27;
        public const uint IMEConvert = 28;
        public const uint IMENonconvert = 29;
        public const uint IMEAccept = 30;
        /// <summary>
        /// IMEAccept and IMEAceept are both 30; either spelling compiles to the same number.
        /// </summary>
        public const uint IMEAceept = 30;
        public const uint IMEModeChange = 31;
        public const uint Space = 32;
        public const uint Prior = 33;
        public const uint PageUp = 33;
        public const uint Next = 34;
        public const uint PageDown = 34;
        public const uint End = 35;
        public const uint Home = 36;
        public const uint Left = 37;
        public const uint Up = 38;
        public const uint Right = 39;
        public const uint Down = 40;
        public const uint Select = 41;
        public const uint Print = 42;
        public const uint Execute = 43;
        public const uint Snapshot = 44;
        public const uint PrintScreen = 44;
        public const uint Insert = 45;
        public const uint Delete = 46;
        public const uint Help = 47;
        /// <summary>
        /// Digit keys run from 48 to 57, the same numbers as the ASCII characters '0' to '9', so D0
        /// + n is the code for digit n; 58 to 64 are unassigned.
        /// </summary>
        public const uint D0 = 48;
        public const uint D1 = 49;
        public const uint D2 = 50;
        public const uint D3 = 51;
        public const uint D4 = 52;
        public const uint D5 = 53;
        public const uint D6 = 54;
        public const uint D7 = 55;
        public const uint D8 = 56;
        public const uint D9 = 57;
        /// <summary>
        /// Letter keys run from 65 to 90, matching uppercase ASCII 'A' to 'Z'; for example,
        /// (uint)'Q' equals Q, which is 81.
        /// </summary>
        public const uint A = 65;
        public const uint B = 66;
        public const uint C = 67;
        public const uint D = 68;
        public const uint E = 69;
        public const uint F = 70;
        public const uint G = 71;
        public const uint H = 72;
        public const uint I = 73;
        public const uint J = 74;
        public const uint K = 75;
        public const uint L = 76;
        public const uint M = 77;
        public const uint N = 78;
        public const uint O = 79;
        public const uint P = 80;
        public const uint Q = 81;
        public const uint R = 82;
        public const uint S = 83;
        public const uint T = 84;
        public const uint U = 85;
        public const uint V = 86;
        public const uint W = 87;
        public const uint X = 88;
        public const uint Y = 89;
        public const uint Z = 90;
        public const uint LWin = 91;
        public const uint RWin = 92;
        public const uint Apps = 93;
        /// <summary>
        /// Value 94, between Apps (93) and Sleep (95), is unassigned.
        /// </summary>
        public const uint Sleep = 95;
        /// <summary>
        /// Numpad digits run from 96 to 105, so NumPad n is 96 + n; NumPad7 is 103.
        /// </summary>
        public const uint NumPad0 = 96;
        public const uint NumPad1 = 97;
        public const uint NumPad2 = 98;
        public const uint NumPad3 = 99;
        public const uint NumPad4 = 100;
        public const uint NumPad5 = 101;
        public const uint NumPad6 = 102;
        public const uint NumPad7 = 103;
        public const uint NumPad8 = 104;
        public const uint NumPad9 = 105;
        public const uint Multiply = 106;
        public const uint Add = 107;
        public const uint Separator = 108;
        public const uint Subtract = 109;
        public const uint Decimal = 110;
        public const uint Divide = 111;
        /// <summary>
        /// Function keys run from 112 to 135, so F n is 111 + n; F12 is 123 and F24 is 135. Values
        /// 136 to 143 are unassigned before NumLock.
        /// </summary>
        public const uint F1 = 112;
        public const uint F2 = 113;
        public const uint F3 = 114;
        public const uint F4 = 115;
        public const uint F5 = 116;
        public const uint F6 = 117;
        public const uint F7 = 118;
        public const uint F8 = 119;
        public const uint F9 = 120;
        public const uint F10 = 121;
        public const uint F11 = 122;
        public const uint F12 = 123;
        public const uint F13 = 124;
        public const uint F14 = 125;
        public const uint F15 = 126;
        public const uint F16 = 127;
        public const uint F17 = 128;
        public const uint F18 = 129;
        public const uint F19 = 130;
        public const uint F20 = 131;
        public const uint F21 = 132;
        public const uint F22 = 133;
        public const uint F23 = 134;
        public const uint F24 = 135;
        public const uint NumLock = 144;
        public const uint Scroll = 145;
        /// <summary>
        /// In the Shift, Control and Menu pairs, the left key has the even code and the right key
        /// the next odd one, from 160 to 165.
        /// </summary>
        public const uint LShiftKey = 160;
        public const uint RShiftKey = 161;
        public const uint LControlKey = 162;
        public const uint RControlKey = 163;
        public const uint LMenu = 164;
        public const uint RMenu = 165;
        public const uint vBrowserBack = 166;
        public const uint vBrowserForward = 167;
        public const uint vBrowserRefresh = 168;
        public const uint vBrowserStop = 169;
        public const uint vBrowserSearch = 170;
        public const uint vBrowserFavorites = 171;
        public const uint vBrowserHome = 172;
        public const uint vVolumeMute = 173;
        public const uint vVolumeDown = 174;
        public const uint vVolumeUp = 175;
        public const uint vMediaNextTrack = 176;
        public const uint vMediaPreviousTrack = 177;
        public const uint vMediaStop = 178;
        public const uint vMediaPlayPause = 179;
        public const uint vLaunchMail = 180;
        public const uint vSelectMedia = 181;
        public const uint vLaunchApplication1 = 182;
        public const uint vLaunchApplication2 = 183;
        /// <summary>
        /// Several OEM keys carry two names, a descriptive one and a numbered vOem one; for
        /// example, vOemSemicolon and vOem1 are both 186.
        /// </summary>
        public const uint vOemSemicolon = 186;
        public const uint vOem1 = 186;
        public const uint vOemplus = 187;
        public const uint vOemcomma = 188;
        public const uint vOemMinus = 189;
        public const uint vOemPeriod = 190;
        public const uint vOemQuestion = 191;
        public const uint vOem2 = 191;
        public const uint vOemtilde = 192;
        public const uint vOem3 = 192;
        public const uint vOemOpenBrackets = 219;
        public const uint vOem4 = 219;
        public const uint vOemPipe = 220;
        public const uint vOem5 = 220;
        public const uint vOemCloseBrackets = 221;
        public const uint vOem6 = 221;
        public const uint OemQuotes = 222;
        public const uint vOem7 = 222;
        public const uint vOem8 = 223;
        public const uint vOemBackslash = 226;
        public const uint vOem102 = 226;
        public const uint ProcessKey = 229;
        public const uint Packet = 231;
        public const uint Attn = 246;
        public const uint Crsel = 247;
        public const uint Exsel = 248;
        public const uint EraseEof = 249;
        public const uint Play = 250;
        public const uint Zoom = 251;
        public const uint NoName = 252;
        public const uint Pa1 = 253;
        public const uint OemClear = 254;
        /// <summary>
        /// KeyCode is the low 16 bits, 0xFFFF. Every key constant from None to OemClear is below
        /// 256, so masking a packed value with it leaves only the key. Modifiers is an int whose
        /// bits are 0xFFFF0000, so mixing it with these uint values needs an unchecked cast, as in
        /// unchecked((uint)Modifiers).
        /// </summary>
        public const uint KeyCode = 65535;
        /// <summary>
        /// Shift, Control and Alt are the single bits 2^16, 2^17 and 2^18, so they combine with |
        /// and never overlap a key code. For example, Control | Shift | S is 131072 + 65536 + 83 =
        /// 196691; masking with KeyCode gives 83, and masking with 0xFFFF0000 gives 196608.
        /// </summary>
        public const uint Shift = 65536;
        public const uint Control = 131072;
        public const uint Alt = 262144;
    }
}
