-- 本地数据库表结构
create table if not exists CorpIcInfo (
	trade_code varchar(10),
	cop_ems_no varchar(30),
	ems_no varchar(12),
	biz_type varchar(4),
	auth_code varchar(20),
	ALL_OPERATOR varchar(1),
	synonym_code varchar(10)
);

create table if not exists IcCardInfo (
	card_code varchar(20) primary key
);

create table if not exists OperIcInfo (
	biz_type varchar(4),
	trade_code varchar(10),
	cop_ems_no varchar(30),
	ems_no varchar(12),
	synonym_code varchar(10),
	auth_code varchar(20),
	card_code varchar(20),
	DEAL_FLAG varchar(1),
	ALL_OPERATOR varchar(1)
);

create table if not exists OperDelIcInfo (like OperIcInfo);
