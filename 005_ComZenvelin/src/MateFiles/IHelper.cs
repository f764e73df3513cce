/*
 * Contract for a disposable file helper that loads a FileContent from a path, saves one to a path
 * while reporting success, and has Init and UnInit steps.
 */
using Com.Zenvelin.MateFiles.Pages;
using System;


namespace Com.Zenvelin.MateFiles
{
    public interface IHelper : IDisposable
    {
        /// <summary>
        /// 加载文件
        /// </summary>
        FileContent LoadFile(string strFilePath);
        /// <summary>
        /// 保存文件
        /// </summary>
        bool SaveFile(FileContent fileContent, string strFilePath);

        void Init(object objs);

        void UnInit();
    }
}
