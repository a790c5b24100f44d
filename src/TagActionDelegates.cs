using System;

namespace Lorvolin.Dormenex.UhfRfid
{
    /// <summary>
    /// タグ選択
    /// </summary>
    /// <param name="epc">選択するタグのEPCの格納域</param>
    internal delegate void SelectTag(byte[] epc);


    /// <summary>
    /// タグ読み込み
    /// </summary>
    /// <param name="epc">対象EPCの格納域</param>
    /// <param name="data">読み込んだ内容が格納される格納域</param>
    /// <param name="bank">選択されたタグのメモリバンク</param>
    /// <param name="address">読み込みアドレスを示す格納域</param>
    /// <param name="count">読み込みデータのワード長を示す格納域</param>
    /// <param name="passcode">読み込み認可暗証を格納した格納域</param>
    internal delegate void ReadTag(byte[] epc, UInt16[] data, int bank, int address, int count, byte[] passcode);

    /// <summary>
    /// タグ書き込み
    /// </summary>
    /// <param name="epc">対象EPCの格納域</param>
    /// <param name="data">書込みデータを格納する格納域</param>
    /// <param name="bank">選択されたタグのメモリバンク</param>
    /// <param name="address">書込みアドレスを示す格納域</param>
    /// <param name="passcode">書込み認可暗証を格納した格納域</param>
    internal delegate void WriteTag(byte[] epc, UInt16[] data, int bank, int address, byte[] passcode);

    /// <summary>
    /// タグ 削除
    /// </summary>
    /// <param name="epc">対象EPCの格納域</param>
    /// <param name="passcode">対象EPCのPassCode</param>
    internal delegate void KillTag(byte[] epc, byte[] passcode);

    /// <summary>
    /// Lock Action
    /// </summary>
    public enum LockAction : int
    {
        /// <summary>
        /// リードロック(Ｒｅａｄ Ｌｏｃｋ)
        /// </summary>
        Accessible = 0,
        /// <summary>
        /// リードミルドロック(Ｒｅａｄ　Ｍｉｌｄ　Ｌｏｃｋ)
        /// </summary>
        AlwaysAccessible = 1,
        /// <summary>
        /// ロック(Ｌｏｃｋ)
        /// </summary>
        PasscodeAccessible = 2,
        /// <summary>
        /// ハードロック(Ｈａｒｄ　Ｌｏｃｋ)
        /// </summary>
        AlwaysNotAccessible = 3,
    }

    /// <summary>
    /// タグ ロック
    /// </summary>
    /// <param name="epc">対象EPCの格納域</param>
    /// <param name="action">指示を示す格納域</param>
    /// <param name="bank">メモリバンク表す数値を格納する格納域</param>
    /// <param name="passcode">ロック認可暗証を格納した格納域</param>
    internal delegate void LockTag(byte[] epc, LockAction action, int bank, byte[] passcode);
}
