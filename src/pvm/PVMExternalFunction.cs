namespace pvm
{
    // Externalトレイト用インターフェース
    public interface PVMExternalFunction
    {
        /// <summary>
        /// External 関数の実行
        /// </summary>
        /// <param name="vm">PVM（主に引数を取得するために使用）</param>
        /// <param name="id">External 識別ID</param>
        void executeExternalFunction(Pvm vm, int id);
    }
}
