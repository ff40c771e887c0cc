using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace QuaviNix.Macro.Util.Compress
{
    /// <summary>
    /// 파일 압축,압축풀기 Class
    /// </summary>

    // 주의사항 : ICSharpCode.SharpZipLib.dll 라이브러리를 사용함(http://www.icsharpcode.net/opensource/sharpziplib/Download.aspx)
    //            vs 선택사항에 icsharp code 클래스를 추가해 줘야 사용이 가능함. nuget에서 설치 가능
    public class ZipManager
    {
        /// <summary>
        /// 압축할 폴더 경로에 존재하는 폴더,파일을 압축해미(단, 폴더일 경우 폴더 이하 모든 파일을 포함)
        /// </summary>
        /// <param name="targetFolderPath">압축시킬 폴더 경로</param>
        /// <param name="zipFilePath">생성될 압축파일 경로(확장자 필수)</param>
        /// <param name="password">압축시 비밀번호 부여(단, 사용시 해제시 해당 비밀번호가 일치해야 해제됨)</param>
        /// <param name="isDeleteFolder">압축시키고 폴더는 삭제 여부</param>
        /// <returns></returns>
        public static bool ZipFiles(string targetFolderPath, List<string> filelist, string zipFilePath, string password = "", bool isDeleteFolder = false)
        {
            // Returns false without creating anything when targetFolderPath is not an existing
            // directory; filelist is never checked for null or duplicate names.
            bool result = false;

            if (Directory.Exists(targetFolderPath))
            {
                // 디렉토리 절대 경로의 길이
                int nFullPathLength = (Directory.GetParent(targetFolderPath).ToString()).Length;

                byte[] data;

                // ZipOutputStream 객체 생성 - 생성할 파일 경로 등록
                ZipOutputStream zipOut = new ZipOutputStream(File.Create(zipFilePath));
                try
                {
                    if (password != null && password != "")
                    {
                        zipOut.Password = password;
                    }
                    zipOut.SetLevel(9); // 압축레벨(0: 압축없이, 9:최대압축)

                    // 리스트에 등록된 파일 수만큼 루프
                    foreach (string ifilename in filelist)
                    {
                        // faq.dat 파일을 루트폴더의 item1/faq.dat로 하기 위해서는 targetFolderPath + "/item1/faq.dat" 의 경로로 등록한다.
                        string sfile = targetFolderPath + "\\" + ifilename;

                        // Entry names are the filelist strings exactly as given, so
                        // "item1/faq.dat" lands under item1 in the archive while the file is read
                        // from targetFolderPath plus a backslash plus that name.
                        ZipEntry tmpEntry = new ZipEntry(ifilename);

                        zipOut.PutNextEntry(tmpEntry);

                        // 해당 파일을 FileStream으로 읽는다
                        using (FileStream fs = File.OpenRead(sfile))
                        {
                            data = new byte[fs.Length];
                            // A single Read fills the whole buffer sized to the file length, so each
                            // file is held in memory in full before it is written to the entry.
                            fs.Read(data, 0, data.Length);
                            zipOut.Write(data, 0, data.Length);
                            fs.Close(); // 파일을 닫는다.
                        }
                    }
                    result = true;
                }
                catch
                {
                    result = false;
                    // On any failure the archive is closed, so the partial file can be removed; the
                    // finally block's Finish and Close then do nothing more.
                    zipOut.Close();
                    if (File.Exists(zipFilePath))
                    {
                        File.Delete(zipFilePath);
                    }
                }
                finally
                {
                    // 압축 파일을 최종 완료한다
                    zipOut.Finish();
                    zipOut.Close();
                }
                // 원본 폴더 삭제여부
                if (isDeleteFolder && result)
                {
                    // The source folder is deleted only once zipping succeeded, and its own errors
                    // are swallowed, so the return value reflects only the zip step.
                    try
                    {
                        Directory.Delete(targetFolderPath, true);
                    }
                    catch { }
                }
            }
            return result;
        }
        /// <summary>
        /// 압축할 폴더 경로에 존재하는 폴더,파일을 압축해미(단, 폴더일 경우 폴더 이하 모든 파일을 포함)
        /// </summary>
        /// <param name="targetFolderPath">압축시킬 폴더 경로</param>
        /// <param name="zipFilePath">생성될 압축파일 경로(확장자 필수)</param>
        /// <param name="password">압축시 비밀번호 부여(단, 사용시 해제시 해당 비밀번호가 일치해야 해제됨)</param>
        /// <param name="isDeleteFolder">압축시키고 폴더는 삭제 여부</param>
        /// <returns></returns>
        public static bool ZipFiles(string targetFolderPath, string zipFilePath, string password = "", bool isDeleteFolder = false)
        {
            bool result = false;

            // Same contract as the list overload, but the whole tree under targetFolderPath is
            // walked instead of a caller-chosen list.
            if (Directory.Exists(targetFolderPath))
            {
                // 압축 대상 파일 명단 가져오기
                ArrayList arrFile = GenerateFileList(targetFolderPath);

                // 디렉토리 절대 경로의 길이
                int nFullPathLength = (Directory.GetParent(targetFolderPath).ToString()).Length + 1;

                byte[] data;
                // ZipOutputStream 객체 생성 - 생성할 파일 경로 등록
                ZipOutputStream zipOut = new ZipOutputStream(File.Create(zipFilePath));
                try
                {
                    if(password != null && password != "")
                    {
                        zipOut.Password = password;
                    }
                    zipOut.SetLevel(9); // 압축레벨(0: 압축없이, 9:최대압축)

                    foreach (string file in arrFile)
                    {
                        // faq.dat 파일을 루트폴더의 item1/faq.dat로 하기 위해서는 targetFolderPath + "/item1/faq.dat" 의 경로로 등록한다.
                        ZipEntry tmpEntry = new ZipEntry(file.Remove(0, nFullPathLength));

                        zipOut.PutNextEntry(tmpEntry);

                        // Only empty folders reach here with a trailing slash, added by
                        // GenerateFileList; they become directory entries with no data written.
                        if (file.EndsWith("/"))
                        {// 디렉토리인 경우
                        }
                        else
                        {
                            // 해당 파일을 FileStream으로 읽는다
                            using (FileStream fs = File.OpenRead(file))
                            {
                                data = new byte[fs.Length];
                                fs.Read(data, 0, data.Length);
                                zipOut.Write(data, 0, data.Length);
                                fs.Close(); // 파일을 닫는다.
                            }
                        }
                    }
                    result = true;
                }
                catch
                {
                    result = false;
                    zipOut.Close();
                    if (File.Exists(zipFilePath))
                    {
                        File.Delete(zipFilePath);
                    }
                }
                finally
                {
                    // 압축 파일을 최종 완료한다
                    zipOut.Finish();
                    zipOut.Close();
                }
                // 원본 폴더 삭제여부
                if(isDeleteFolder && result)
                {
                    try
                    {
                        Directory.Delete(targetFolderPath, true);
                    }
                    catch { }
                }
            }
            return result;
        }
        /// <summary>
        /// 주어진 폴더 내부에 존재하는 모든 파일 및 폴더 목록 가져오기
        /// </summary>
        /// <param name="Dir"></param>
        /// <returns></returns>
        private static ArrayList GenerateFileList(string Dir)
        {
            ArrayList fils = new ArrayList();

            // Empty stays true only when this folder holds no files directly; it is then recorded
            // as a directory entry only if it also has no subfolders, so every empty leaf folder
            // survives in the archive.
            bool Empty = true;
            // 폴더 내부 파일 가져옴
            foreach (string file in Directory.GetFiles(Dir))
            {
                fils.Add(file); // 목록에 파일 주소 등록
                Empty = false;
            }

            if (Empty)
            { // 폴더인 경우
                if (Directory.GetDirectories(Dir).Length == 0)
                {
                    // 비어있는 폴더인 경우
                    fils.Add(Dir + "/");
                }
            }
            // 하위 폴더 내부의 파일 목록 가져옴(재귀호출)
            foreach (string dirs in Directory.GetDirectories(Dir))
            {
                // 파일 목록 추가함
                foreach (object obj in GenerateFileList(dirs))
                {
                    // Results are appended depth-first, files of a folder before those of its
                    // subfolders, each as a full path.
                    fils.Add(obj);
                }
            }
            return fils; // 파일 목록 리턴
        }



        /// <summary>
        /// 특정 zip 파일에 존재하는 모든 파일 및 폴더를 해당 폴더에 압축해제함
        /// </summary>
        /// <param name="zipFilePath">압축을 풀 zip 파일 경로</param>
        /// <param name="unZipTargetFolderPath">압축 푼 파일,폴더를 생성시킬 경로</param>
        /// <param name="password">해당 zip 압축 파일 해제시 정보입력할 비밀번호</param>
        /// <param name="isDeleteZipFile">압축을 풀면 해당 zip 파일을 삭제할 지 여부</param>
        /// <returns></returns>
        public static bool UnZipFiles(string zipFilePath, string unZipTargetFolderPath, string password = "", bool isDeleteZipFile = false)
        {
            bool result = false;

            if (File.Exists(zipFilePath))
            {
                // The password must be set before the first GetNextEntry so encrypted entries can
                // be read; an empty or null password leaves entries to be read unencrypted.
                ZipInputStream zipIn = new ZipInputStream(File.OpenRead(zipFilePath));
                if (password != null && password != "")
                {
                    zipIn.Password = password;
                }
                try
                {
                    ZipEntry entry;
                    while ((entry = zipIn.GetNextEntry()) != null)
                    {
                        // Any absolute name or a name with a ".." segment aborts the whole
                        // extraction, which then returns false; files already written stay on
                        // disk.
                        if (!IsRelativeEntryName(entry.Name))
                        {
                            throw new InvalidDataException(entry.Name);
                        }

                        string directoryName = Path.GetDirectoryName(entry.Name);
                        string fileName = Path.GetFileName(entry.Name);

                        // Paths are joined by plain string concatenation, so unZipTargetFolderPath
                        // needs a trailing separator; without it "C:\out" and "pkg\a.txt" become
                        // "C:\outpkg\a.txt".
                        Directory.CreateDirectory(unZipTargetFolderPath + directoryName);

                        // 디렉토리인 경우 빈 문자열을 반환함
                        if (fileName != String.Empty)
                        {
                            // 추출할 대상 파일 생성
                            using (FileStream streamWriter = File.Create(unZipTargetFolderPath + entry.Name))
                            {
                                // 입력스트림으로 부터 읽은데이터를 저장할 바이트 배열
                                int size = 2048;
                                // Entries are copied in 2048-byte chunks, so large files are never
                                // held in memory at once, unlike the zip side.
                                byte[] data = new byte[size];
                                while (true)
                                {
                                    // 인풋스트림으로 부터 읽은데이터를 size에 할당
                                    size = zipIn.Read(data, 0, data.Length);
                                    if (size > 0)
                                    {
                                        // 추출할 대상 파일에 data 데이터의 0번째 인덱스부터 size까지의 바이트를 씀
                                        streamWriter.Write(data, 0, size);
                                    }
                                    else
                                    {
                                        // 바이트 읽지 못하면 스트림을 닫음
                                        break;
                                    }
                                }
                                streamWriter.Close();
                            }
                        }
                    }
                    result = true;
                }
                catch 
                {
                    // Any error, including a wrong password or a rejected entry name, is reported
                    // only as false with no detail.
                    result = false;
                }
                finally
                {
                    zipIn.Close();
                }
                // 원본 zip 파일 삭제 여부
                if (isDeleteZipFile && result)
                {
                    try
                    {
                        File.Delete(zipFilePath);
                    }
                    catch { }
                }
            }
            return result;
        }

        /// <summary>
        /// zip 항목 이름이 대상 폴더 기준의 상대 경로인지 확인
        /// </summary>
        private static bool IsRelativeEntryName(string name)
        {
            // Null, empty and rooted names, such as "C:\x" or "\x", are all rejected before the
            // segment check.
            if (string.IsNullOrEmpty(name) || Path.IsPathRooted(name))
            {
                return false;
            }
            // Both separators are checked because entry names may use either; "a/../b" and
            // "a\..\b" both fail.
            foreach (string part in name.Split('/', '\\'))
            {
                if (part == "..")
                {
                    return false;
                }
            }
            return true;
        }
    }
}
