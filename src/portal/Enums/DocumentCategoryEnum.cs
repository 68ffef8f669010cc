namespace portal.Enums
{
    // =====================================================
    // ENUMS - Document Categories
    // =====================================================

    public enum DocumentCategoryEnum
    {
        /// <summary>
        /// Nghị quyết - Văn bản do cấp lãnh đạo thông qua về chủ trương, đường lối
        /// </summary>
        Resolution,

        /// <summary>
        /// Thông báo - Việc thông báo các sự việc, quyết định chung đến các phòng ban
        /// </summary>
        Notification,

        /// <summary>
        /// Value 2, between Notification at 1 and Letter at 3; inserting a member above shifts
        /// every member below it.
        /// </summary>
        Template,

        Letter,

        /// <summary>
        /// Value 4; Memo and Memorandum (27) are distinct members.
        /// </summary>
        Memo,

        /// <summary>
        /// Value 5; a separate member from Contract (25) and Memorandum (27).
        /// </summary>
        Agreement,

        /// <summary>
        /// Value 6; Policy, Rules (17) and Regulation (37) are three distinct values.
        /// </summary>
        Policy,

        Procedure,

        Instruction,

        Manual,

        /// <summary>
        /// Value 10; Form, Template (2) and NoticeSlip (33) are distinct values.
        /// </summary>
        Form,

        Report,

        /// <summary>
        /// Value 12; separate from ProjectProposal (21) and Submission (24).
        /// </summary>
        Proposal,

        Request,

        /// <summary>
        /// Value 14, the last member before Decision at 15.
        /// </summary>
        Application,

        /// <summary>
        /// Quyết định - Văn bản xác lập quyền và nghĩa vụ của tổ chức, cá nhân
        /// </summary>
        Decision,

        /// <summary>
        /// Chỉ thị - Yêu cầu nhắc nhở các nhân viên về tuân thủ chính sách
        /// </summary>
        Directive,

        /// <summary>
        /// Quy định - Văn bản quy định chi tiết nội dung công việc và nội quy, quy chế làm việc
        /// </summary>
        Rules,

        /// <summary>
        /// Thông cáo - Truyền đạt nội dung cụ thể về lịch trình sự kiện và thông báo quan trọng
        /// </summary>
        Notice,

        /// <summary>
        /// Hướng dẫn - Tài liệu hướng dẫn thực hiện công việc và các hoạt động
        /// </summary>
        Guideline,

        /// <summary>
        /// Kế hoạch - Tài liệu hoạch định các hoạt động để đạt được mục tiêu
        /// </summary>
        Plan,

        /// <summary>
        /// Đề án - Bản đề xuất ý tưởng công việc (khác với ProjectProposal - đề xuất dự án)
        /// </summary>
        ProjectProposal,

        /// <summary>
        /// Đề cương - Tài liệu mô tả cấu trúc, mục tiêu và các nội dung chính của một dự án, chương trình hoặc kế hoạch
        /// </summary>
        Scheme,

        /// <summary>
        /// Biên bản - Bằng chứng xác nhận về các thỏa thuận đã thống nhất giữa các bên
        /// </summary>
        Minutes,

        /// <summary>
        /// Tờ trình - Văn bản đệ trình để xin ý kiến phê duyệt giải quyết công việc
        /// </summary>
        Submission,

        /// <summary>
        /// Hợp đồng - Văn bản ghi nhận về các hoạt động giữa các bên đã ký kết
        /// </summary>
        Contract,

        /// <summary>
        /// Công văn - Phương tiện trao đổi thông tin thuận tiện giữa các tổ chức
        /// </summary>
        Correspondence,

        /// <summary>
        /// Bản ghi nhớ - MoU, cam kết thực hiện điều khoản trong hợp tác
        /// </summary>
        Memorandum,

        /// <summary>
        /// Giấy ủy quyền - Giao cho người khác thực hiện các công việc của mình
        /// </summary>
        AuthorizationDocument,

        /// <summary>
        /// Thư mời - Thiết lập mối quan hệ giao tiếp giữa các cá nhân hoặc tổ chức
        /// </summary>
        Invitation,

        /// <summary>
        /// Value 30; Introduction, Dispatch and Tranfer sit between Invitation at 29 and NoticeSlip
        /// at 33.
        /// </summary>
        Introduction,

        Dispatch,

        /// <summary>
        /// Value 32; parsing from text needs this exact spelling, and Other is 38.
        /// </summary>
        Tranfer,

        /// <summary>
        /// Phiếu báo - Slip thông báo cho nhân viên khi có dịch vụ mới (ban, bưu kiện, gói hàng)
        /// </summary>
        NoticeSlip,

        /// <summary>
        /// Giấy mời - Official Letter/Invitation - Thư mời chính thức gửi cho nhân viên để tham dự cuộc họp, hội nghị, sự kiện hoặc tham gia các hoạt động
        /// </summary>
        OfficialLetter,

        /// <summary>
        /// Chương trình - Involves cross-cutting areas like design, monitoring and evaluation
        /// </summary>
        Program,

        /// <summary>
        /// Dự án - Substantive and financial information on the progress, structure and remaining work
        /// </summary>
        Project,

        /// <summary>
        /// Quy chế
        /// </summary>
        Regulation,

        /// <summary>
        /// Khác
        /// </summary>
        Other
    }
}
