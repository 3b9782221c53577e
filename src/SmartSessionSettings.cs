/*
 * JwtHandler joins these three values into its key bytes; Secret is required.
 */
namespace WelsaDex.Session;

public class SmartSessionSettings
{
    public string? Audience { get; set; }
    public string? Tenant { get; set; }
    public string? Secret { get; set; }
}
