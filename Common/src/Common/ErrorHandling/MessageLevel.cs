namespace Common.ErrorHandling
{
    public enum MessageLevel
    {
        Information,
        Error
    }
}
