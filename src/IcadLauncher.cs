/*
 * Opens one iCAD file from start to finish. It checks that the path exists and ends in .icd, loads
 * the ini settings, makes sure iCAD is running and in front, then lets SeihinUpdater rewrite
 * 3Dseihin.txt. Only when that file changed does it run the refresh command on a worker thread
 * while this thread clicks OK in the ３Ｄ製品フォルダ dialog. It then opens the model, or activates it if
 * it is already loaded, and runs the unresolved-parts command. Failures end in a message box, and
 * timeouts get their own message.
 */
using IcadFileLauncher.Models;
using IcadFileLauncher.Native;
using sxnet;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using static IcadFileLauncher.Native.Win32Api;

namespace IcadFileLauncher
{
    public class IcadLauncher
    {
        private readonly IniService _iniService = new IniService();
        private readonly SeihinUpdater _seihinUpdater = new SeihinUpdater();
        private readonly IcadProcessService _processService = new IcadProcessService();
        private readonly DialogAutomationService _dialogService = new DialogAutomationService();
        private readonly Logger _logger = new Logger();

        /// <summary>
        /// ファイルを開く
        /// </summary>
        public void Open(string filePath, bool read_only)
        {
            try
            {
                if (!System.IO.File.Exists(filePath))
                {
                    MessageBox.Show("ファイルが存在しません");
                    return;
                }

                // The comparison ignores case, so ".ICD" passes, but a .lnk is rejected here, so
                // the caller must resolve shortcuts first.
                if (!string.Equals(Path.GetExtension(filePath), ".icd", StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show("iCADファイルのみ開けます");
                    return;
                }

                _logger.Write("=== 起動開始 ===");
                _logger.Write("TargetFile: " + filePath);

                var setting = _iniService.Load();
                bool updated;
                string command = "";

                // EnsureRunning throws TimeoutException if the main window does not appear in
                // time, and the first catch reports that as a startup timeout.
                _processService.EnsureRunning(setting);
                _processService.Activate(setting);

                // False can mean no matching rule, an unchanged list or an error that Update
                // catches and logs itself, so no exception reaches this method from here.
                updated = _seihinUpdater.Update(filePath, setting.Rules, setting.AppendMode);

                if (!updated)
                {
                    _logger.Write("3Dseihin.txt更新なし");
                }

                //3Dseihin.txtの内容を更新する場合しか
                //此処のブロックは通らない。
                SxSys.init(3999);
                // アクティブなウィンドウがあるか確認
                bool createdDummy = false;
                SxWindow Win = SxWindow.getActive();

                if (updated)
                {

                    // The refresh command needs an active window. A dummy is created only when
                    // none exists, and createdDummy records this so that only the dummy is deleted
                    // later.
                    if (Win == null)
                    {
                        // ウィンドウが無い場合だけダミーを作る
                        command = ";NEW;CLR,NOPD";
                        SxSys.command(command, true);
                        Win = SxWindow.getActive();
                        createdDummy = true;
                        _logger.Write("ダミーウィンドウを作成");
                    }

                    //作成したウィンドウを次元CLOSEMにして作業を見せないようにする。
                    Win.setDim(true);
                    //3Dseihin.txtを反映させる。
                    Thread thread = new Thread(() =>
                    {
                        // The command runs on a separate thread with false as its second argument,
                        // so this thread stays free to wait for the ３Ｄ製品フォルダ dialog and click its
                        // OK button.
                        command = ";TD4MAK;PATREE;TREESET";
                        SxSys.command(command, false);
                    });
                    thread.SetApartmentState(ApartmentState.MTA);
                    thread.Start();
                    //起動時更新の「３Ｄ製品フォルダ」をクリックする。
                    _dialogService.WaitAndPushOkButton("３Ｄ製品フォルダ", 5000);
                    //念の為。
                    _dialogService.PushOkButton("３Ｄ製品フォルダ");

                    // WaitAndPushOkButton gives up after 5000 ms with a message box, and its
                    // result is ignored, so the flow continues either way. After a 500 ms pause,
                    // Join blocks with no timeout until the command thread returns, so the model
                    // opens only after the refresh has finished.
                    Thread.Sleep(500);
                    thread.Join();
                }
                SxFileModel file = new SxFileModel(filePath);
                // The model is looked up by folder and by name without extension, and an already
                // loaded model is only activated, so read_only affects a fresh open only.
                SxModel model = SxModel.getModel(file.getDir(), file.getFileNameNoExt());

                if (model == null)
                {
                    model = file.open(read_only);
                    _logger.Write("ファイルオープン");
                }
                else
                {
                    model.setActive();
                    _logger.Write("すでに開かれている図面のため、該当図面をアクティブ化");
                }

                // createdDummy is true only when the dummy was created above, so a window the
                // user already had is never deleted.
                if (createdDummy) { Win.delete(); _logger.Write("ダミーウィンドウを削除"); }

                //フォルダ色付けの際、未解決のパーツがあればiCADのコマンド一発で中間ファイルを作成して
                //パーツを再読込させて文字やパーツを正しく表示させる。
                command = ";TD4MOD;PTUSOL @GO";
                // This runs on every successful open, whether or not 3Dseihin.txt changed.
                SxSys.command(command, true);
                _logger.Write("未解決パーツコマンド実行");
                _logger.Write("=== 起動完了 ===");
            }
            catch (TimeoutException ex)
            {
                _logger.Write("TIMEOUT: " + ex.Message);

                MessageBox.Show(
                    "iCADの起動がタイムアウトしました。\n" +
                    "ライセンス状態や実行ファイルを確認してください。",
                    "起動エラー",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                _logger.Write("ERROR: " + ex.ToString());

                MessageBox.Show(
                    "エラーが発生しました。\n\n" + ex.Message,
                    "エラー",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
    }
}
