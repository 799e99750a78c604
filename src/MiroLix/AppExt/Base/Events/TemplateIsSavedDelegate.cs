using MiroLix.IO.Events;

namespace MiroLix.AppExt.Base.Events
{
    /// <summary>
    /// テンプレートのイベント。e.Object はテンプレートのキー（未保存なら ""）
    /// </summary>
    public delegate void TemplateIsSavedDelegate(object sender, SimpleEventArgs e);
}
