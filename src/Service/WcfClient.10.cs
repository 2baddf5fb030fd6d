namespace DorreZo.Service
{
    public partial class WcfClient
    {
    }
}
