/*
 * Enums whose int values are stored in database columns or used as filters. Every member has a
 * Description label, which EnumExtensions.GetDescription returns in place of the member name.
 */
using System.ComponentModel;

namespace Dashboard.Backend.DAL.Enums
{
    public static class Enums
    {
        /// <summary>
        /// Stored as int in LOG_Type; 0 is left free for "all types" in log filters.
        /// </summary>
        public enum LogType
        {
            [Description("Bilgi")]
            Info = 1,
            [Description("Hata")]
            Error = 2,
            [Description("Backend işlemi")]
            Backend = 3,
            [Description("Uygulama işlemi")]
            AppLog = 4,
            [Description("Yetkilendirme")]
            Authorization = 5,
            [Description("Rol işlemi")]
            Role = 6,
            [Description("Şifre değişikliği")]
            PasswordChange = 7,
            [Description("Dosya işlemi")]
            File = 8,
            [Description("Klasör ekleme")]
            FolderAdd = 9,
            [Description("Klasör güncelleme")]
            FolderUpdate = 10,
            [Description("İçerik durumu güncelleme")]
            ContentStatusUpdate = 11,
            /// <summary>
            /// These ints are stored in LOG_Type, so changing an existing member's number changes
            /// what stored rows mean.
            /// </summary>
            [Description("API anahtarı işlemi")]
            ApiKey = 12
        }

        /// <summary>
        /// Stored as int in AKC_PermissionId.
        /// </summary>
        public enum ApiKeyPermission
        {
            /// <summary>
            /// No member has 0. A stored 0 maps to no member, and GetDescription then returns "0".
            /// </summary>
            [Description("Okuma")]
            Read = 1,
            [Description("Yazma")]
            Write = 2
        }

        /// <summary>
        /// The kind of a component type, from CMT_Slug.
        /// </summary>
        public enum ComponentTypeKind
        {
            /// <summary>
            /// The members after Unknown take no explicit value, so they count up from 0: ShortText
            /// is 1, Date is 6, MultipleFile is 22. Adding or moving a member shifts the number of
            /// every later member.
            /// </summary>
            [Description("Bilinmeyen")]
            Unknown = 0,
            [Description("Kısa metin")]
            ShortText,
            [Description("Uzun metin")]
            LongText,
            [Description("HTML metin")]
            HtmlText,
            [Description("Sayı")]
            Number,
            [Description("Saat")]
            Hour,
            [Description("Tarih")]
            Date,
            [Description("Açılır liste")]
            Dropdown,
            [Description("Dosya")]
            File,
            [Description("Video dosyası")]
            FileVideo,
            [Description("Görsel")]
            Image,
            [Description("Bağlantı")]
            Url,
            [Description("Özel veri")]
            CustomData,
            [Description("BB kodu")]
            BBCode,
            [Description("Seçim listesi")]
            Checklist,
            [Description("Tekli seçim listesi")]
            RadioList,
            [Description("Sayfa")]
            Page,
            [Description("Çoklu sayfa")]
            MultiPage,
            [Description("Sayfa tipi")]
            PageType,
            [Description("Sayfa bileşeni referansı")]
            PageRefComp,
            [Description("Bileşen referansı")]
            RefComp,
            [Description("JSON içerik")]
            JsonContent,
            [Description("Çoklu dosya")]
            MultipleFile
        }

        /// <summary>
        /// Inactive and Active are the stored status values (e.g. MNU_Status 0/1).
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// All is -1, outside the stored values 0 and 1.
            /// </summary>
            [Description("Tümü")]
            All = -1,
            [Description("Pasif")]
            Inactive = 0,
            [Description("Aktif")]
            Active = 1
        }

        /// <summary>
        /// The members have no explicit values, so Asc is 0, Desc is 1 and OrderDESC is 2.
        /// default(ListOrder) is Asc.
        /// </summary>
        public enum ListOrder
        {
            [Description("Artan")]
            Asc,
            [Description("Azalan")]
            Desc,
            [Description("Sıraya göre azalan")]
            OrderDESC
        }
    }
}
