-- The database of DrariLin.Core's mapped entities, with the table and column names that their maps
-- give, and the stored procedures that K2Service calls. Batches are separated by GO lines.
CREATE TABLE Articles (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Alias NVARCHAR(400) NULL,
    ArticleCategoryId INT NULL,
    Language NVARCHAR(10) NULL,
    Content NVARCHAR(MAX) NULL,
    CreateDate DATETIME NULL,
    Description NVARCHAR(500) NULL,
    Image NVARCHAR(300) NULL,
    ModifyDate DATETIME NULL,
    Title NVARCHAR(300) NULL);
CREATE TABLE ArticleCategories (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name NVARCHAR(250) NULL,
    Code NVARCHAR(255) NULL,
    NameAlias NVARCHAR(255) NULL,
    Language NVARCHAR(10) NULL,
    ParentId INT NULL);
CREATE TABLE Catagories (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name NVARCHAR(255) NULL,
    NameAlias NVARCHAR(255) NULL,
    Language NVARCHAR(10) NULL,
    ParentId INT NULL,
    IsDisplay BIT NULL,
    Image NVARCHAR(1024) NULL,
    BackGroundImage NVARCHAR(1024) NULL,
    Description NVARCHAR(2000) NULL);
CREATE TABLE ChatMessage (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FromUser NVARCHAR(255) NULL,
    ToUser NVARCHAR(255) NULL,
    Message NVARCHAR(MAX) NULL,
    TimeStamp DATETIME NULL,
    Status INT NULL,
    IsSendEmail BIT NULL);
CREATE TABLE Cities (
    CityId INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name NVARCHAR(255) NULL);
CREATE TABLE ConfigParam (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ConfigKey NVARCHAR(255) NULL,
    ConfigValue NVARCHAR(MAX) NULL);
CREATE TABLE GiaPhaGioiTinh (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Gioitinh NVARCHAR(255) NULL);
CREATE TABLE GiaPhaTinhTrang (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Tinhtrang NVARCHAR(255) NULL);
CREATE TABLE GiaPhaVaiTro (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Vaitro NVARCHAR(255) NULL);
CREATE TABLE GiaPhaThanhVien (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ParentId INT NULL,
    GioiTinhId INT NULL,
    TinhTrangId INT NULL,
    VaiTroId INT NULL,
    Anh NVARCHAR(255) NULL,
    Antang NVARCHAR(255) NULL,
    Hoten NVARCHAR(255) NULL,
    HotenAlias NVARCHAR(255) NULL,
    HuongTho NVARCHAR(255) NULL,
    Laconthu INT NULL,
    Nammat NVARCHAR(255) NULL,
    Namsinh NVARCHAR(255) NULL,
    Nghenghiep NVARCHAR(255) NULL,
    Thuocdoithu INT NULL,
    STT NVARCHAR(255) NULL,
    Tentu NVARCHAR(255) NULL,
    SoDienThoai NVARCHAR(255) NULL,
    Tomtat NVARCHAR(MAX) NULL,
    Thuongchu NVARCHAR(255) NULL,
    ThuongchuAlias NVARCHAR(255) NULL,
    ThanhVienThamKhao BIT NULL);
CREATE TABLE HtmlContent (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ViewSection NVARCHAR(150) NULL,
    ViewAction NVARCHAR(250) NULL,
    Language NVARCHAR(10) NULL,
    Content NVARCHAR(MAX) NULL);
CREATE TABLE [User] (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserName NVARCHAR(255) NOT NULL,
    PasswordHash NVARCHAR(255) NOT NULL);
CREATE TABLE People (
    PersonId INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CityId INT NULL,
    Name NVARCHAR(255) NULL,
    BirthDay DATETIME NULL,
    Notes NVARCHAR(255) NULL,
    RecordDate DATETIME NULL);
CREATE TABLE Phones (
    PhoneId INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PersonId INT NULL,
    Type INT NULL,
    Number NVARCHAR(255) NULL,
    RecordDate DATETIME NULL);
CREATE TABLE ThanhVienBenNgoai (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ThuocThanhVien INT NULL,
    IdVaiTro INT NULL,
    Hoten NVARCHAR(255) NULL,
    HotenAlias NVARCHAR(255) NULL,
    Tomtat NVARCHAR(255) NULL);
GO
-- The member @id and all its descendants, depth first, children in their Laconthu order. NameTree is
-- the chain of names from @id down to the member.
CREATE PROCEDURE GetCayGiaPha @id INT
AS
BEGIN
    WITH Cay AS (
        SELECT t.Id, t.ParentId, t.Hoten, t.HotenAlias, t.Tentu, t.STT, t.Thuocdoithu, t.Laconthu,
               ISNULL(t.GioiTinhId, 0) AS GioiTinhId, t.TinhTrangId, ISNULL(t.VaiTroId, 0) AS VaiTroId,
               t.Namsinh, t.Nammat, t.Anh, t.ThanhVienThamKhao,
               CAST(t.Hoten AS NVARCHAR(4000)) AS NameTree,
               CAST(CONCAT(RIGHT(CONCAT('0000000000', t.Laconthu), 10), RIGHT(CONCAT('0000000000', t.Id), 10)) AS NVARCHAR(4000)) AS SortPath
        FROM GiaPhaThanhVien t
        WHERE t.Id = @id
        UNION ALL
        SELECT c.Id, c.ParentId, c.Hoten, c.HotenAlias, c.Tentu, c.STT, c.Thuocdoithu, c.Laconthu,
               ISNULL(c.GioiTinhId, 0), c.TinhTrangId, ISNULL(c.VaiTroId, 0),
               c.Namsinh, c.Nammat, c.Anh, c.ThanhVienThamKhao,
               CAST(CONCAT(p.NameTree, N' / ', c.Hoten) AS NVARCHAR(4000)),
               CAST(CONCAT(p.SortPath, RIGHT(CONCAT('0000000000', c.Laconthu), 10), RIGHT(CONCAT('0000000000', c.Id), 10)) AS NVARCHAR(4000))
        FROM GiaPhaThanhVien c
        INNER JOIN Cay p ON c.ParentId = p.Id
    )
    SELECT Id, ParentId, Hoten, HotenAlias, Tentu, STT, Thuocdoithu, Laconthu, GioiTinhId, TinhTrangId, VaiTroId,
           Namsinh, Nammat, Anh, ThanhVienThamKhao, NameTree
    FROM Cay
    ORDER BY SortPath;
END
GO
-- The members whose ids stand in the comma-separated list @ids, by generation.
CREATE PROCEDURE GetCayGiaPhaByIds @ids NVARCHAR(MAX)
AS
BEGIN
    SELECT t.Id, t.ParentId, t.Hoten, t.HotenAlias, t.Tentu, t.STT, t.Thuocdoithu, t.Laconthu,
           ISNULL(t.GioiTinhId, 0) AS GioiTinhId, t.TinhTrangId, ISNULL(t.VaiTroId, 0) AS VaiTroId,
           t.Namsinh, t.Nammat, t.Anh, t.ThanhVienThamKhao, t.Hoten AS NameTree
    FROM GiaPhaThanhVien t
    WHERE CONCAT(',', REPLACE(@ids, ' ', ''), ',') LIKE CONCAT('%,', t.Id, ',%')
    ORDER BY t.Thuocdoithu, t.Id;
END
GO
