-- GymnasiuMag schema: the tables and procedures that the forms use.
create table classmessinfo (classmessname nvarchar(50) not null)
GO
create table classinfo (classname nvarchar(50) not null)
GO
create table classdomess (
    id int identity(1,1) not null,
    classmessname nvarchar(50),
    classname nvarchar(50),
    startclasstime nvarchar(20),
    endclasstime nvarchar(20),
    jiaolian nvarchar(50),
    weekday nvarchar(10),
    classnum int,
    remark nvarchar(200))
GO
create table employinfo (empname nvarchar(50) not null, respons nvarchar(50))
GO
create table empclassinfo (cardno nvarchar(50) not null, classname nvarchar(50), jiaolian nvarchar(50))
GO
create table empenterclass (empcardno nvarchar(50) not null, starttime datetime)
GO
create table jlenterclass (
    jiaolian nvarchar(50),
    classname nvarchar(50),
    enterdate nvarchar(50),
    classhours int,
    empnum int,
    remark nvarchar(200))
GO
create table CardType (CardTypeName nvarchar(50) not null, CardAgio float not null)
GO
create table GoodsSort (SortID nvarchar(20) not null, SortName nvarchar(50) not null)
GO
create table SortAgio (CardTypeName nvarchar(50) not null, SortID nvarchar(20) not null, SortName nvarchar(50) not null, SortAgio float)
GO
create proc UP_CardType_GetList
as
select CardTypeName from CardType order by CardTypeName
GO
create proc UP_OddInfo_Show @CardTypeName nvarchar(50)
as
select * from CardType where CardTypeName = @CardTypeName
GO
create proc UP_SortAgio_ShowCase @CardTypeName nvarchar(50)
as
select CardType.CardTypeName as 卡类别, SortID as 类别代码, SortName as 商品类别名称, CardAgio as 分类折扣
from GoodsSort, CardType where CardType.CardTypeName = @CardTypeName order by SortID
GO
create proc UP_SortAgio_GetShow @CardTypeName nvarchar(50)
as
select CardTypeName as 卡类别, SortID as 类别代码, SortName as 商品类别名称, SortAgio as 分类折扣
from SortAgio where CardTypeName = @CardTypeName order by SortID
GO
create proc UP_SortAgio_ADD @CardTypeName nvarchar(50), @SortID nvarchar(20), @SortName nvarchar(50), @SortAgio float
as
insert into SortAgio (CardTypeName, SortID, SortName, SortAgio) values (@CardTypeName, @SortID, @SortName, @SortAgio)
GO
create proc UP_SortAgio_Update @CardTypeName nvarchar(50), @SortName nvarchar(50), @SortAgio float
as
update SortAgio set SortAgio = @SortAgio where CardTypeName = @CardTypeName and SortName = @SortName
GO
