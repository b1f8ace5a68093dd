/*
 * Holds the Turkish user-facing texts returned with operation results. They cover general save,
 * update, delete, success and error messages, login and user-registration texts, content and
 * page-type lookups, root-page labels in Turkish and English, and publish-approval errors.
 */
namespace Dashboard.Backend.BLL.Constant;

/// <summary>
/// The members are static fields, not constants, so any code can reassign a message for the whole
/// process at run time.
/// </summary>
public static class Messages
{
    public static string Added = "Kayıt edildi.";
    public static string Update = "Kayıt güncellendi.";
    public static string Delete = "Kayıt silindi.";
    public static string Success = "İşlem başarılı.";
    public static string Error = "İşlem başarısız!";
    public static string UserNotFound = "Kullanıcı bulunamadı.";
    public static string PasswordError = "Şifre hatalı.";
    public static string SuccessfulLogin = "Login işlemi başarılı.";
    public static string UserAlreadyExists = "Bu kullanıcı zaten mevcut";
    public static string ContnetAlreadyExists = "Bu ID'li içerik zaten mevcut!";
    public static string AdminRegistered = "Kullanıcı başarıyla kayıt edildi";
    public static string AccessTokenCreated = "Access Token oluşturuldu.";
    public static string AuthrozationDenied = "Çık";
    public static string ContentNotFound = "İçerik bulunamadı.";
    public static string PageTypeUsing = "Sayfa tipi sayfalarda kullanılmaktadır.";
    public static string ContentNotFoundAddNewContent = "Gösterilecek sonuç bulunamadı, bir tane içerik ekleyerek başlayabilirsiniz.";
    public static string RootPageTR = "Kök Sayfa";
    public static string RootPageEn = "Root Page";

    /// <summary>
    /// The $ prefix has no effect here because the string contains no interpolation holes.
    /// </summary>
    public static string ParentPageNotFound = $"Parent Sayfası Bulunamadı!";
    public static string PublishPageNotPackaged = "Sayfa onayda olmayan bir bileşen paketlenemez.";
    public static string PublishNotConfirmedParent = "Onaysız üst eleman tespit edildi. Başarılı işlem için önce üst elemanı onaya gönderin!";
    public static string PublishNotConfirmedPage = "Onaysız sayfa tespit edildi. İçerik onayı için önce sayfa onaylanmalıdır!";
}
