/*
 * Fetches paged board and FAQ lists. Both methods pass a filter and search text, and Paged then
 * adds the page number, runs the call and returns that page's rows, with the total page count in
 * the out argument.
 */
using System.Data;

namespace Velveria.Framework.DataValue.Board
{
    public class BoardDac
    {
        // 게시판 리스트 (공지사항: board_type 2)
        public DataTable usp_Web_Get_Board_List(int board_type, int page, string searchText, out int totalPage)
        {
            return new DbProcedure("usp_Web_Get_Board_List").In("p_board_type", board_type).In("p_searchText", searchText).Paged(page, out totalPage);
        }

        // FAQ 리스트
        public DataTable usp_Web_Get_FAQ_List(string faq_category, int page, string searchText, out int totalPage)
        {
            return new DbProcedure("usp_Web_Get_FAQ_List").In("p_faq_category", faq_category).In("p_searchText", searchText).Paged(page, out totalPage);
        }
    }
}
