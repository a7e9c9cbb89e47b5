/*
 * Turns a pair of byte codes into a letter character and a display colour. The constructor runs
 * both mappings once, and the results stay in the public fields.
 */
using UnityEngine;

public class LetterObject {

    public char mLetter;
    public Color mColor;

    public LetterObject(byte letterCode, byte colorCode) {
        initChar(letterCode);
        initColor(colorCode);
    }

    /// <summary>
    /// Code n from 1 to 26 gives the nth capital letter, so 3 gives 'C'.
    /// </summary>
    private void initChar(byte letterCode) {
        switch (letterCode) {
            case 1:
                mLetter = 'A';
                break;
            case 2:
                mLetter = 'B';
                break;
            case 3:
                mLetter = 'C';
                break;
            case 4:
                mLetter = 'D';
                break;
            case 5:
                mLetter = 'E';
                break;
            case 6:
                mLetter = 'F';
                break;
            case 7:
                mLetter = 'G';
                break;
            case 8:
                mLetter = 'H';
                break;
            case 9:
                mLetter = 'I';
                break;
            case 10:
                mLetter = 'J';
                break;
            case 11:
                mLetter = 'K';
                break;
            case 12:
                mLetter = 'L';
                break;
            case 13:
                mLetter = 'M';
                break;
            case 14:
                mLetter = 'N';
                break;
            case 15:
                mLetter = 'O';
                break;
            case 16:
                mLetter = 'P';
                break;
            case 17:
                mLetter = 'Q';
                break;
            case 18:
                mLetter = 'R';
                break;
            case 19:
                mLetter = 'S';
                break;
            case 20:
                mLetter = 'T';
                break;
            case 21:
                mLetter = 'U';
                break;
            case 22:
                mLetter = 'V';
                break;
            case 23:
                mLetter = 'W';
                break;
            case 24:
                mLetter = 'X';
                break;
            case 25:
                mLetter = 'Y';
                break;
            case 26:
                mLetter = 'Z';
                break;
            // Codes 0 and 27 to 255 all land here and give '\0'. Callers such as the overlay stop
            // at a zero code before reaching this case.
            default:
                mLetter = '\0';
                break;
        }
    }

    /// <summary>
    /// Only codes 1 (red) and 2 (blue) are named. Every other byte, including 0, falls back to
    /// black, so an unknown code still yields a colour.
    /// </summary>
    private void initColor(byte colorCode) {
        switch (colorCode) {
            case 1:
                mColor = Color.red;
                break;
            case 2:
                mColor = Color.blue;
                break;
            default:
                mColor = Color.black;
                break;
        }
    }
}
