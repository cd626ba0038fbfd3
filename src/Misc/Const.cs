/*
 * Shared constants: which monitoring states count as input-allowed and which as a PIN error, and
 * the process name whose presence switches Context into maintenance. PINWaiting checks
 * ErrorInputState after each Enter. Context looks the name up with Process.GetProcessesByName,
 * which matches names without the .exe extension.
 */
using OctpassInputIgnore.Enum;

namespace OctpassInputIgnore.Misc
{
    public static class Const
    {
        /// <summary>
        /// 入力を許可する状態（カードのみ、カード＋PIN）
        /// </summary>
        public static readonly InputMonitoringState[ ] AllowInputState =
        {
            InputMonitoringState.RegistedCardInputAllow,
            InputMonitoringState.RegistedCardPINInputAllow
        };

        /// <summary>
        /// エラーの状態
        /// </summary>
        public static readonly InputMonitoringState[ ] ErrorInputState =
        {
            InputMonitoringState.RegistedCardPINError
        };

        /// <summary>
        /// 管理ツールのプロセス名。動いている間はメンテナンス中とする
        /// </summary>
        public const string AdminTool = "AdminTool";
    }
}
