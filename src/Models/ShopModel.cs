/*
 * Holds the model for shop pages together with the request models for shop lists, shop detail,
 * bookmarks and reviews. ShopModel is a container of untyped DataTables and a DataSet for a view
 * to read by column name. The other classes are bound from request fields. Review upload also
 * takes a posted file, so that request must be multipart.
 */
using System.Data;
using System.Web;

namespace web.velveria.co.kr.Models
{
    public class ShopModel
    {
        /// <summary>
        /// These tables are independent properties; nothing in this class fills them from
        /// Shop_DataSet or keeps them in sync with it.
        /// </summary>
        public DataTable shop_info { get; set; }
        public DataTable Shop_Image { get; set; }
        public DataTable Shop_Review { get; set; }
        public DataTable shop_category { get; set; }
        public DataSet Shop_DataSet { get; set; }
    }

    public class ShopListModel
    {
        public string latitude { get; set; }
        public string longitude { get; set; }
        /// <summary>
        /// u_idx sits next to location and filters, so one request supplies both the user and the
        /// coordinates and search options used for the list.
        /// </summary>
        public int u_idx { get; set; }
        public int page { get; set; }
        public string shop_category { get; set; }
        public string searchText { get; set; }
        public string sort { get; set; }
        public string shop_type { get; set; }
    }

    public class ShopDetailModel
    {
        /// <summary>
        /// Repeats every ShopListModel field and adds shop_idx.
        /// </summary>
        public int shop_idx { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public int u_idx { get; set; }
        public int page { get; set; }
        public string shop_category { get; set; }
        public string searchText { get; set; }
        public string sort { get; set; }
        public string shop_type { get; set; }
    }

    public class ShopReviewCheckModel
    {
        public int u_idx { get; set; }
        public int shop_idx { get; set; }
    }

    public class ShopBookmarkListModel
    {
        public string latitude { get; set; }
        public string longitude { get; set; }
        public int u_idx { get; set; }
        public int page { get; set; }
        public string searchText { get; set; }
        public string sort { get; set; }
    }

    /// <summary>
    /// The Insert and Delete class names are spelled as shown; renaming either one changes the type
    /// that callers bind to.
    /// </summary>
    public class ShopBookmakrInsert
    {
        public int u_idx { get; set; }
        public int shop_idx { get; set; }
    }

    public class ShopBookmakrDelete
    {
        public int u_idx { get; set; }
        /// <summary>
        /// Here shop_idx is a string, while ShopBookmakrInsert uses an int, so this binding does
        /// not require a number.
        /// </summary>
        public string shop_idx { get; set; }
    }

    public class ShopReviewListModel
    {
        public int shop_idx { get; set; }
        public int page { get; set; }
    }

    public class ShopReviewUploadModel
    {
        public int u_idx { get; set; }
        public int shop_idx { get; set; }
        /// <summary>
        /// grade is an unrestricted int; binding does not limit it to a rating scale.
        /// </summary>
        public int grade { get; set; }
        public string review_contents { get; set; }
        /// <summary>
        /// HttpPostedFileBase is bound only from a multipart/form-data upload, and it is null when
        /// no file field is sent.
        /// </summary>
        public HttpPostedFileBase review_image { get; set; }
    }

    public class ShopReviewReportModel
    {
        public int review_idx { get; set; }
        public int u_idx { get; set; }
        /// <summary>
        /// Both the category and the free text are plain strings with no fixed set of values.
        /// </summary>
        public string reason_category { get; set; }
        public string reason_contents { get; set; }
    }

    public class ShopReviewDeleteModel
    {
        public int review_idx { get; set; }
        public int u_idx { get; set; }
        public int shop_idx { get; set; }
    }
}
