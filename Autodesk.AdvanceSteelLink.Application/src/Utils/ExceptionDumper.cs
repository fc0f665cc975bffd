/*
 * Writes a readable dump of an exception's stack to a log file in the user application folder and
 * to Trace, then shows a warning box. DumpException formats each stack frame (modifiers, return
 * type, declaring type, method name, parameters, IL and native offsets, source file, module) and
 * then the raw stack trace. Every fragment passes through PrintMessage, which appends it to the
 * file and writes it to Trace. On the first PrintMessage call in the process, a static flag
 * triggers one size check that deletes a log larger than 100000 bytes. Errors while checking or
 * writing the file are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class ExceptionDumper
    {
        private static bool m_bCheckedForBigSize = false;

        public static void DumpException(Exception e)
        {
            PrintMessage(DateTime.Now.ToString());
            PrintMessage("\n");
            // Passing true asks for file name information, which frame.GetFileName reports when
            // symbols are available.
            StackTrace st = new StackTrace(e, true);

            int id = 0;
            foreach (StackFrame frame in st.GetFrames())
            {
                MethodBase m = frame.GetMethod();
                // The frame counter is zero-padded to two digits, so the fourth frame prints as
                // "03".
                PrintMessage(id.ToString("d02"));
                if (m.IsStatic) PrintMessage(" static ");
                if (m.IsVirtual) PrintMessage(" virtual ");
                if (m.IsPublic) PrintMessage(" public ");
                // Constructors are not MethodInfo, so they and any other non-method frames print
                // as " void ".
                if (m is MethodInfo)
                {
                    MethodInfo mi = m as MethodInfo;
                    PrintMessage(" ");
                    PrintMessage(mi.ReturnType.ToString());
                    PrintMessage(" ");
                }
                else
                {
                    PrintMessage(" void ");
                }
                if (m.DeclaringType != null)
                {
                    PrintMessage(m.DeclaringType.FullName);
                    PrintMessage(".");
                }
                PrintMessage(m.Name);
                PrintMessage(" ");
                if (m.GetParameters() != null)
                {
                    int numChildren = m.GetParameters().Length;
                    if (m.GetParameters().Length > 0)
                    {
                        PrintMessage(" (");
                        int paramIndex = 0;
                        foreach (ParameterInfo paramInfo in frame.GetMethod().GetParameters())
                        {
                            PrintMessage(paramInfo.ParameterType.ToString());
                            PrintMessage(" ");
                            PrintMessage(paramInfo.Name);
                            // A comma follows every parameter except the last. For example, (int
                            // a, string b) prints as "System.Int32 a,System.String b".
                            if (paramIndex != numChildren - 1)
                                PrintMessage(",");
                            paramIndex++;
                        }
                        PrintMessage(") ");
                    }
                }
                int offset;
                // Zero offsets are left out of the line.
                if (frame.GetILOffset() != 0)
                {
                    PrintMessage("+ ");
                    offset = frame.GetILOffset();
                    PrintMessage(offset.ToString());
                    PrintMessage(" bytes(IL) ");
                }
                if (frame.GetNativeOffset() != 0)
                {
                    PrintMessage("+ ");
                    offset = frame.GetNativeOffset();
                    PrintMessage(offset.ToString());
                    PrintMessage(" bytes(Native) ");
                }

                if (frame.GetFileName() != null)
                {
                    PrintMessage(" file:");
                    PrintMessage(frame.GetFileName());
                    PrintMessage(" ");
                }

                if (m.Module != null)
                {
                    PrintMessage(" module:");
                    PrintMessage(m.Module.Name);
                    PrintMessage(" ");
                }

                PrintMessage("\n");
                id++;
            }
            PrintMessage("Stack trace : \n" + e.StackTrace + "\n");
            // A modal OK box with an exclamation icon is shown after logging; its text and caption
            // are taken from resources.
            MessageBox.Show(ResourceManager.GetString("R177"),
                ResourceManager.GetString("R176"), 
                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        private static string ExceptionDumpFilePath()
        {
            return Path.Combine(RevitLinkUtils.GetOrCreateUserApplicationPath(), "AdvanceSteelLinkLog.err");
        }

        private static bool CheckedForBigSize()
        {
            return m_bCheckedForBigSize;
        }

        /// <summary>
        /// Returns the flag's previous value while storing the new one.
        /// </summary>
        private static bool SetCheckedForBigSize(bool bSet)
        {
            bool bTemp = m_bCheckedForBigSize;
            m_bCheckedForBigSize = bSet;
            return bTemp;
        }

        private static void CheckForBigSize()
        {
            // If over 100kb dump everything
            string strFileName = ExceptionDumpFilePath();
            bool bDelete = false;

            // Opening in append mode creates the file if it is missing, so a new log reads as
            // length 0 and is kept.
            StreamWriter sw = new StreamWriter(strFileName, true);
            if (sw.BaseStream.Length > 100000)
            {
                bDelete = true;
            }
            sw.Flush();
            sw.Close();

            // The file is deleted only after the writer is closed, since it is still held open
            // before then.
            if (bDelete)
            {
                File.Delete(strFileName);
            }
        }

        private static void PrintMessage(string str)
        {
            // Make a check for really big files, we don't want to keep too much information
            if (!CheckedForBigSize())
            {
                try
                {
                    CheckForBigSize();
                }
                catch (Exception)
                {
                }
                // The flag is set even if the check threw, so the size check runs at most once per
                // process.
                SetCheckedForBigSize(true);
            }

            try
            {
                // A new writer is opened and closed for each fragment, so every fragment reaches
                // the file before PrintMessage returns.
                StreamWriter sw = new StreamWriter(ExceptionDumpFilePath(), true);

                sw.Write(str);

                sw.Flush();
                sw.Close();
            }
            catch (Exception)
            {
            }

            // Trace output happens even when the file write failed.
            Trace.Write(str);
        }    
    }
}
