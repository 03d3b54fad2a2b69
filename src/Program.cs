/*
 * Starts the app: initialise constants, load the device list from file, run the home form, then
 * write the device list back.
 */
using System;
using System.Windows.Forms;
using BraneTec.bean;
using BraneTec.constant;
using BraneTec.form;

namespace BraneTec
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Constant.init();
            DeviceBean.GetDevicesByFile();
            HomeForm homeForm = new HomeForm();
            //窗口显示后再检查网络，提示需要窗口
            homeForm.Shown += (sender, e) => DeviceInfo.checkNetWork();
            Application.Run(homeForm);
            // Runs only after Application.Run returns, that is, once the home form has closed.
            DeviceBean.setDevicesToFile();
        }
    }
}
