using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

/// <summary>
/// Shared helpers: the collected error text, C-like number parsing, file access that reports
/// failures as null or false, and the messages to the parent's progress window.
/// </summary>
public static class Base
{
    // Collected error messages; Program writes them to the error file with KO.
    public static string m_sErrorText = "";
    // The error file named by the ini, null when there is none.
    public static string m_sErrorFile = null;

    private const int WM_COPYDATA = 0x004A;

    [StructLayout(LayoutKind.Sequential)]
    private struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

    /// <summary>
    /// Like C's atoi: leading blanks, an optional sign, then digits up to the first other
    /// character. "0012" gives 12, a string with no digits gives 0.
    /// </summary>
    public static int Atoi(string s)
    {
        if (s == null) return 0;
        s = s.TrimStart();
        int i = 0;
        bool bNeg = false;
        if (i < s.Length && (s[i] == '-' || s[i] == '+'))
        {
            bNeg = s[i] == '-';
            i++;
        }
        int iVal = 0;
        for (; i < s.Length && s[i] >= '0' && s[i] <= '9'; i++)
            iVal = iVal * 10 + (s[i] - '0');
        return bNeg ? -iVal : iVal;
    }

    /// <summary>
    /// A double written with a decimal point, "1234.56"; 0 when the text is not a number.
    /// </summary>
    public static double Atodf(string s)
    {
        double d;
        if (s == null || !double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            return 0;
        return d;
    }

    public static StreamReader OpenFile4Read(string sFile)
    {
        try
        {
            return new StreamReader(sFile);
        }
        catch
        {
        }
        return null;
    }

    public static StreamWriter OpenFile4Write(string sFile)
    {
        try
        {
            return new StreamWriter(sFile, false);
        }
        catch
        {
        }
        return null;
    }

    public static bool CopyFile(string sFrom, string sTo, bool bOverwrite)
    {
        try
        {
            File.Copy(sFrom, sTo, bOverwrite);
            return true;
        }
        catch
        {
        }
        return false;
    }

    public static bool DeleteFile(string sFile)
    {
        try
        {
            File.Delete(sFile);
            return true;
        }
        catch
        {
        }
        return false;
    }

    public static void wait(int iMs)
    {
        Thread.Sleep(iMs);
    }

    /// <summary>
    /// Sends WM_COPYDATA to the progress window hWnd: wParam is the sender hFrom, dwData the
    /// command iCmd, and the data the Unicode text "iCode;sText" with its terminating zero.
    /// A failure, such as a system with no user32, returns false.
    /// </summary>
    public static bool send_msg_to_nota(int hWnd, int iCmd, int hFrom, int iCode, string sText)
    {
        IntPtr p = IntPtr.Zero;
        try
        {
            byte[] b = Encoding.Unicode.GetBytes(iCode + ";" + sText + "\0");
            p = Marshal.AllocHGlobal(b.Length);
            Marshal.Copy(b, 0, p, b.Length);
            COPYDATASTRUCT cds = new COPYDATASTRUCT();
            cds.dwData = new IntPtr(iCmd);
            cds.cbData = b.Length;
            cds.lpData = p;
            SendMessage(new IntPtr(hWnd), WM_COPYDATA, new IntPtr(hFrom), ref cds);
            return true;
        }
        catch
        {
            return false;
        }
        finally
        {
            if (p != IntPtr.Zero)
                Marshal.FreeHGlobal(p);
        }
    }
}
