using LORRIRIA.MVVM;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Представление для диалога создания сообщения
    /// </summary>
    public class NewMessageViewModel : DialogViewModel
    {
        public string Message { get; set; }
    }
}
