-- Database schema of medicine (PostgreSQL 15).
-- Load into an empty database: psql -v ON_ERROR_STOP=1 -d medicine -f schema.sql
--
-- Types follow the C# models: Guid -> uuid, DateTime -> timestamp (without time zone),
-- decimal -> numeric (money where the SQL works with ::money), double -> double precision,
-- int -> integer, bool -> boolean, string -> text, byte[] -> bytea, Guid[] -> uuid[].
-- The code uses the all-zero uuid for "none" in reference columns, so there are no foreign keys.

-- Time-ordered ids: the code reads "newest" from ORDER BY ...id DESC and .Last().
-- Version-7 UUID: 48-bit Unix time in milliseconds, version 7, 12 bits of sub-millisecond time,
-- then the random bits and variant of gen_random_uuid().
CREATE FUNCTION uuid_generate_v7() RETURNS uuid
LANGUAGE sql VOLATILE
AS $$
    SELECT encode(overlay(uuid_send(gen_random_uuid())
                          PLACING int8send((floor(ms)::bigint << 16)
                                           | 28672  -- 0x7000: version 7
                                           | floor((ms - floor(ms)) * 4096)::bigint)
                          FROM 1 FOR 8), 'hex')::uuid
    FROM (SELECT extract(epoch FROM clock_timestamp()) * 1000 AS ms) AS t;
$$;

-- Settings, read by Resources/Config.cs: configindex n is ConfigItem n-1.
CREATE TABLE tb_config (
    configid          uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    configname        text,
    configgroupid     integer,
    configcode        text,
    confignote        text,
    configtypeid      integer,
    configvaluetext   text,
    configvaluenumber integer,
    configvaluedata   bytea,
    configindex       integer
);

-- Users and doctors; usertypeid 1 = admin. The login compares userpassword as plain text.
CREATE TABLE tb_user (
    userid          uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    usercode        text,
    userpassword    text,
    usertypeid      integer,
    userisdocter    boolean,
    username        text,
    usercode2       text,
    user2id         integer,
    usergroup       text,
    usergroupid     uuid,
    userphonenumber text
);

CREATE TABLE tb_group (
    groupid   uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    groupname text,
    groupcode text
);

CREATE TABLE tb_warehouse (
    warehouseid     uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    warehousecode   text,
    warehousename   text,
    warehousekeeper uuid,
    warehousetypeid uuid[],
    userids         uuid[]  -- not in the model; empty or NULL = every user sees the warehouse
);

CREATE TABLE tb_customer (
    customerid          uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    customername        text,
    customeraddress     text,
    customercode        text,
    customerage         text,
    customerdate        timestamp DEFAULT now(),
    customerphonenumber text
);

-- bankuserid / bankwarehouse NULL = every user / warehouse.
CREATE TABLE tb_bank (
    bankid            uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    bankcode          text,
    bankname          text,
    banknumber        text,
    bacnkaccountname  text,
    bankacqid         text,
    banklogo          bytea,
    bankenable        boolean,
    bankqr            bytea,
    ismain            boolean,
    bankuserid        uuid[],
    bankwarehouse     uuid[]
);

CREATE TABLE tb_supplier (
    supplierid          uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    suppliercode        text,
    suppliername        text,
    supplieraddress     text,
    supplierphonenumber text,
    representative      text,
    resentativeposition text,
    supplierbankaccount text,
    suppliertaxcode     text,
    supplierbankname    text,
    powerofattorney     text
);

CREATE TABLE tb_represent (
    representid          uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    representcode        text,
    representname        text,
    supplier             integer[],
    representphonenumber text,
    rp_position          text,
    rp_powerofattorney   text
);

CREATE TABLE tb_itemselltype (
    itemselltypeid     integer PRIMARY KEY,
    itemselltypename   text,
    itemselltypeconfig text
);

CREATE TABLE tb_itemtype (
    itemtypeid   integer PRIMARY KEY,
    itemtypecode text,
    itemtypename text,
    reporttypeid integer
);

CREATE TABLE tb_itemtag (
    itemtagid    uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    itemtagdate  timestamp DEFAULT now(),
    itemtagvalue text,
    itemtagcolor text,
    itemtagcheck integer
);

-- itemtypename holds the item type code.
CREATE TABLE tb_item (
    itemid         uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    itemcode       text,
    itembarcode    text,
    itemname       text,
    itemproperties text,
    itemtypename   text,
    itemunit       text,
    itemtag        uuid[],
    itemcountry    text,
    itemcompany    text,
    itemwrap       text,
    itemnumber     text,
    itemcanreturn  boolean,
    itemquantity   double precision,
    itemenable     boolean,
    itemnote       text,
    itemstore      integer[],
    itemversion    integer,
    itemshow       boolean,
    itemlevel      text,
    itemuse        text,
    itemcontent    text,
    itemtypeid     integer,
    itemusermanual text,
    itemselltypeid integer,
    itemstt20      integer,
    itembidding    boolean,
    itemtl         integer,
    warning        text,
    itemform       text,
    itemlifespan   text,
    decisionnumber text
);

CREATE TABLE tb_itemprice (
    itempriceid   uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    itemid        uuid,
    itemprice     numeric,
    itempricedate timestamp DEFAULT now()
);

-- contracttypeid 1 = contract; 2-5 = appendix (contract_masterid = the contract).
CREATE TABLE tb_contract (
    contractid             uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    contractdate           timestamp DEFAULT now(),
    supplierid             uuid,
    ct_suppliercode        text,
    ct_suppliername        text,
    ct_supplieraddress     text,
    ct_supplierphonenumber text,
    ct_representative      text,
    ct_resentativeposition text,
    ct_supplierbankaccount text,
    ct_suppliertaxcode     text,
    contracteffectivedate  timestamp,
    contractexpirydate     timestamp,
    ct_authority           text,
    contractsubtotal       numeric,
    contractvatrate        double precision,
    contractvatamount      numeric,
    contracttotalamount    numeric,
    contractpaymentmethod  text,
    contractform           text,
    contractserialno       text,
    contractinvoiceno      integer,
    contractenable         boolean DEFAULT true,
    contractcode           text,
    representid            uuid,
    ct_supplierbankname    text,
    ct_decision            text,
    ct_decisiondate        timestamp,
    contract_masterid      uuid,
    contracttypeid         integer,
    contractauthority      text,
    contractcontent        text
);

CREATE TABLE tb_contractdata (
    contractdataid           uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    contractid               uuid,
    ctd_no                   integer,
    ctd_itemname             text,
    ctd_itemunit             text,
    ctd_itemquantity         double precision,
    ctd_itemprice            numeric,
    ctd_itemtotalamount      numeric,
    itemid                   uuid,
    ctd_itemquantityimported double precision DEFAULT 0,
    ctd_matrungthau          text,
    ctd_masterid             uuid,
    ctd_typeid               integer,
    ctd_itemoldprice         numeric,
    ctd_itemgroup            text
);

CREATE TABLE tb_tender (
    tenderid                    uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    tendercontract              text,
    tendercontracteffectivedate timestamp,
    tendercontractexpirydate    timestamp,
    tendertype                  text,
    tendernote                  text,
    itemid                      uuid,
    tenderprice                 numeric,
    tendercongbo                text,
    tendermaib                  text
);

-- Stock batches. storedetaltypeid 1 = batch (purchase inserts leave it out), 2 = return child,
-- 3 = transfer child; children point to their batch through storedetal_masterid.
CREATE TABLE tb_storedetal (
    storedetalid              uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    storedetaltypeid          integer DEFAULT 1,
    warehouseid               uuid,
    sd_itemid                 uuid,
    sd_itemregistrationnumber text,
    sd_itemexpiry             timestamp,
    sd_itemquantity           double precision,
    sd_itemremainingquantity  double precision,
    sd_itemseries             numeric,
    sd_itempricevat           numeric,
    sd_itemsellprice          numeric,
    sd_supplierid             uuid,
    sd_representid            uuid,
    storedetadate             timestamp DEFAULT now(),
    storedetanote             text,
    storedetal_masterid       uuid,
    sd_contractdataid         uuid,
    storedetal_ownerid        uuid,
    sd_itemlockquantity       double precision DEFAULT 0
);

-- A batch owns itself: the purchase insert leaves storedetal_ownerid out, and returns, transfers
-- and sync find a batch's lines through it (tb_billdetal.getBilldetalReturnByBillid).
CREATE FUNCTION tb_storedetal_owner() RETURNS trigger
LANGUAGE plpgsql
AS $$
BEGIN
    NEW.storedetal_ownerid := COALESCE(NEW.storedetal_ownerid, NEW.storedetalid);
    RETURN NEW;
END
$$;
CREATE TRIGGER tb_storedetal_owner BEFORE INSERT ON tb_storedetal
    FOR EACH ROW EXECUTE FUNCTION tb_storedetal_owner();

-- Bills. billtypeid: 1 sale, 2 customer return, 3 purchase, 4 return to supplier, 5 payment,
-- 6 discount payment, 7 transfer out, 8 transfer in.
CREATE TABLE tb_bill (
    billid                   uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    billdate                 timestamp DEFAULT now(),
    billbuyer                text,
    billphonenumber          text,
    billaddress              text,
    invoicepaymethod         text,
    invoicebanknumber        text,
    billbuyercccd            text,
    billtaxcode              text,
    billcompanyname          text,
    billuserid               uuid,
    billusername             text,
    billtotalamount          money,
    billimportagentgroupid   uuid,
    billimportagentid        uuid,
    billimportagentname      text,
    billusedate              timestamp,
    billimportagentgroupname text,
    billbuyercode            text,
    billbuyerage             text,
    billcash                 numeric,
    billchange               numeric,
    billtransfer             numeric,
    billprescriptionid       integer,
    billprescriptiondata     text,
    billnote                 text,
    invoicebankcode          text,
    billqrkey                text,
    billtypeid               integer,
    supplierid               uuid,
    sp_suppliercode          text,
    sp_suppliername          text,
    representid              uuid,
    rp_representcode         text,
    rp_representname         text,
    billtotalamountvat       money,
    billusecode              text,
    bill_masterid            uuid,
    billcontractid           uuid,
    bill_paid                numeric,
    bill_canpay              boolean,
    warehouseid              uuid,
    syncid                   integer,
    invoicetotal             numeric,
    bill_ownerid             uuid  -- not in the model; only in tb_bill.getOwnerID
);

CREATE TABLE tb_billdetal (
    billdetalid                 uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    billid                      uuid,
    billdetalordernumber        integer,
    billdetalitemname           text,
    billdetalitemunit           text,
    billdetalitemquantity       double precision,
    billdetalitemprice          money,
    billdetalitemtotalamount    money,
    billdetalstoredetalid       uuid,
    billdetalnote               text,
    billdetalitemid             uuid,
    billdetaldate               timestamp DEFAULT now(),
    billdetalitemcode           text,
    billdetalitempricevat       money,
    billdetalitemtotalamountvat money,
    bd_canpay                   boolean,
    billdetal_paid              numeric,
    billdetal_masterid          uuid,
    contractdataid              uuid,
    tenderid                    uuid,
    invoice                     text,
    billdetal_ownerid           uuid,
    billdetalpayed              boolean
);

-- Stock counts. dm_billstatusid: 1 new, 3 completed, 5 sync mark.
CREATE TABLE tb_bill_kiemke (
    bill_kiemkeid      uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    dm_billstatusid    integer,
    userid             uuid,
    bill_kiemkedate    timestamp DEFAULT now(),
    bill_kiemkeusedate timestamp,
    warehouseid        uuid,
    ketquakiemke       text,
    ykiendexuat        text,
    finish_userid      uuid
);

CREATE TABLE tb_billdetal_kiemke (
    billdetal_kiemkeid uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    bill_kiemkeid      uuid,
    storedetalid       uuid,
    itemid             uuid,
    soluong_tonkho     double precision,
    soluong_thucte     double precision,
    soluong_hongvo     double precision,
    soluong_chenhlech  double precision
);

CREATE TABLE tb_debtconfirmation (
    debtconfirmationid uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    dcf_date           timestamp,
    dcf_status         integer,
    dcf_userid         uuid
);

-- dcfi_quantity and dcfi_price are not in the model.
CREATE TABLE tb_debtconfirmationinfo (
    debtconfirmationinfoid uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    debtconfirmationid     uuid,
    billid                 uuid,
    billdetalid            uuid,
    dcfi_quantity          double precision,
    dcfi_price             money,
    debtvalue              money
);

-- Report templates: reportvalue holds the .xlsx/.docx file; reportuseruse NULL = every user.
CREATE TABLE tb_report (
    reportid          uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    reportdate        timestamp DEFAULT now(),
    reportname        text,
    reportvalue       bytea,
    reporttype        integer,
    reportuser        integer,
    report_masterid   uuid,
    reportenable      boolean DEFAULT true,
    reportprintsize   integer,
    reportsql         text,
    reportrowname     integer,
    reportrowformat   integer,
    reportrowdata     integer,
    reportuseruse     uuid[],
    reportfilename    text,
    reportvaluebase64 text  -- not in the model; copied by WindowMoveReport
);

-- reportdetaltype 1 = text replace, 3 = sub-table rows.
CREATE TABLE tb_reportdetal (
    reportdetalid   uuid PRIMARY KEY DEFAULT uuid_generate_v7(),
    reportid        uuid,
    reportdetaltype integer,
    textfind        text,
    textreplacetype integer,
    reportdetasql   text,
    textreplace     text
);

-- Sync runs; trangthai 1 = running, 2 = done.
CREATE TABLE tb_dongbo (
    dongboiid  integer GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    dongbodate timestamp DEFAULT now(),
    soluong    integer,
    trangthai  integer
);

CREATE TABLE tb_prescription (
    prescriptionid       integer GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    prescriptioncode     text,
    prescriptiondate     timestamp,
    patientcode          integer,
    patientname          text,
    patientaddress       text,
    patientage           text,
    patientdiagnose      text,
    patientbirthdayyear  integer,
    doctorcode           text,
    doctorname           text,
    doctornote           text,
    doctorroomid         integer,
    patientgender        text,
    patientweight        double precision,
    doctorid             integer,
    doctordepartmentname text
);

CREATE TABLE tb_prescriptiondetal (
    prescriptiondetalid integer GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    prescriptionid      integer,
    pd_itemid           uuid,
    pd_itemcode         text,
    dosage              text,
    usermanual          text,
    pd_itemunit         text,
    pd_itemname         text,
    pd_itemquatity      double precision,
    pd_itemuse          text,
    pd_itemtypeid       integer
);

CREATE TABLE tb_shortcuttype (
    shortcuttypeid   integer PRIMARY KEY,
    shortcuttypename text
);

CREATE TABLE tb_shortcut (
    shortcutid     integer GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    shortcutcode   text,
    shortcutvalue  text,
    shortcuttype   integer,
    shortcutenable boolean
);

-- Start rows: without them the program cannot start on an empty database.

-- Settings 1-10 (ConfigItem order). Every row has a text and a number so each getter can read it.
-- 3 (licence) and 8 (super admin account) stay empty; 4 and 5 are connection strings.
INSERT INTO tb_config (configname, configvaluetext, configvaluenumber, configindex) VALUES
    ('GetItemPrice',       '', 0, 1),   -- 1 = sale price from the batch, else from tb_itemprice
    ('GetShowRepresents',  '', 0, 2),   -- > 0 shows representatives on purchases
    ('GetCopyright',       '', 0, 3),   -- licence value
    ('GetConnect',         '', 0, 4),   -- connection string of the sales database
    ('GetBackupConnect',   '', 0, 5),   -- connection string of the report database
    ('GetTokenEinvoice',   '', 0, 6),   -- e-invoice account
    ('ShowSLConTrongKho',  '', 0, 7),   -- 1 = show the quantity left in stock
    ('SupperAdminAccount', '', 0, 8),   -- LZMA + Base64 of the super admin's userid
    ('GetContractOnly',    '', 0, 9),   -- 1 = sell from contract batches only
    ('GetRequestTender',   '', 0, 10);  -- > 0 checks purchase prices against tenders

-- First user: admin / admin.
INSERT INTO tb_user (usercode, userpassword, usertypeid, userisdocter, username)
VALUES ('admin', 'admin', 1, false, 'Quản trị');

-- First warehouse, visible to every user.
INSERT INTO tb_warehouse (warehousecode, warehousename, userids)
VALUES ('KHO1', 'Kho chính', '{}');

-- Catalog lookups that no screen fills: the item dialog preselects the first sell type and type,
-- and the doctor dialog the first group. Sell type 1 marks purchase lines payable.
INSERT INTO tb_itemselltype (itemselltypeid, itemselltypename) VALUES (1, 'BÁN LẺ');
INSERT INTO tb_itemtype (itemtypeid, itemtypecode, itemtypename) VALUES (1, 'THUOC', 'Thuốc');
INSERT INTO tb_group (groupname, groupcode) VALUES ('Khoa khám bệnh', 'KKB');
