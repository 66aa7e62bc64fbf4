/*
 * Supplies the Android implementation of IPrintTestPageController; each of its preview, print and
 * printer-selection members throws NotImplementedException instead of returning a task.
 */
using System;
using System.Threading.Tasks;
using Evritro.Mobile.ServiceProxy.Interfaces;

namespace Evritro.Mobile.SppMobile.Droid.Common
{
    public class PrintTestPageController : IPrintTestPageController
    {
        public Task<bool> PrintPreviewAsync(string jobName)
        {
            throw new NotImplementedException();
        }

        public Task<bool> PrintToPrinterAsync(string jobName)
        {
            throw new NotImplementedException();
        }

        public Task<bool> SelectPrinterAsync(double x, double y)
        {
            throw new NotImplementedException();
        }
    }
}
