namespace EdTrainer
{
    /// <summary>
    /// дополнительные данные для формирования ответного сообщения
    /// </summary>
    class MessageData
    {
        public string RequestPositionID;
    }
}
