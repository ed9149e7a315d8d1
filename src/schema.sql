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

-- Contract and appendix print templates, loaded by these fixed ids in UCAdminContractVM. Type 16
-- fills the Word file in reportvalue once per row of reportsql, run with the contract's own
-- properties as parameters. Detail type 1 replaces textfind by the column textreplace (a column
-- named bangchu_* is written in words); type 3 puts the rows of reportdetasql, run with the row's
-- other columns, as a table in place of the paragraph holding textfind. The appendix prints one
-- file per appendix of the contract; one without lines of its own lists the contract's lines.
-- Disabled, so the report list, which runs reports without a contract, does not offer them.
INSERT INTO tb_report (reportid, reportname, reporttype, reportenable, reportfilename, reportsql, reportvalue)
VALUES ('019dcc9d-4c68-7439-a17d-e4020087853f', 'Hợp đồng', 16, false, 'hopdong.docx',
    'SELECT c.contractid, c.contractcode AS filename, c.contractcode AS sohopdong, to_char(c.ct_decisiondate, ''DD/MM/YYYY'') AS ngayky,
        c.ct_suppliername AS nhacungcap, c.ct_representative AS daidien, c.ct_resentativeposition AS chucvu,
        replace(to_char(c.contractsubtotal, ''FM999,999,999,990''), '','', ''.'') AS tienhang, replace(to_char(c.contractvatamount, ''FM999,999,999,990''), '','', ''.'') AS tienthue,
        replace(to_char(c.contracttotalamount, ''FM999,999,999,990''), '','', ''.'') AS tongtien, c.contracttotalamount AS bangchu_tongtien
    FROM tb_contract c WHERE c.contractid = @contractid',
    decode(
        '504b0304140000000800e4928d5dc94f1ab0eb000000ae010000130000005b436f6e74656e745f54797065735d2e786d'
        '6c7d50bd4ec33010de790acb2b8a1d181042493af03302437980937d492cecb3e5734bfbf6386de9800ae3ddf7abaf5b'
        'ed82175bccec22f5f246b5522099681d4dbdfc58bf34f7527001b2e023612ff7c872355c75eb7d4216554cdccbb994f4'
        'a0359b1903b08a09a92263cc014a3df3a413984f9850dfb6ed9d36910a5269cae22187ee0947d8f8229e77f57d2c92d1'
        'b3148f47e292d54b48c93b03a5e27a4bf6574a734a505579e0f0ec125f5782d4171316e4ef8093eead2e939d45f10eb9'
        'bc42a82cfd15b3d5369a4da84af5bfcd859e711c9dc1b37e714b391a64ae9307afce4800473ffdf561eee11b504b0304'
        '140000000800e4928d5db9814471b00000002a0100000b0000005f72656c732f2e72656c738dcf3b0ec2300c06e09d53'
        '44de695a068450932e08a92b2a078812378d681e4ac2a3b7270303200646dbbf3fcb6df7b033b9614cc63b064d550341'
        '27bd324e33380fc7f50e48cac229317b870c164cd0f1557bc259e4b29326131229884b0ca69cc39ed22427b422553ea0'
        '2b93d1472b7229a3a641c88bd0483775bda5f1dd00fe61925e3188bd6a800c4bc07f6c3f8e46e2c1cbab45977f9cf84a'
        '1459448d99c1dd4745d5ab5d1516286fe9c78bfc09504b0304140000000800e4928d5d16a01187260200008408000011'
        '000000776f72642f646f63756d656e742e786d6ccd96b16edb301040f77e05c1b98de4a4705dc172100f69961841e34c'
        '8651d0144da9b58e0249d975b74c5d9b161dba25053ab44b5174b3860ece8fe84f7a94ec7849874ed172e4f1c8bb77a7'
        '03a9eee1db7446e6429b4441485b7b3e2502b88a129021bd181e3fe950622c8388cd1488902e85a187bd47dd4510299e'
        'a7022c410f60824548636bb3c0f30c8f45cacc9eca04a06daa74ca2caa5a7a0ba5a34c2b2e8cc100e9ccdbf7fdb697b2'
        '04680f5d4e54b47463568933ed86d79c2c82399b85946330a1a9d7eb7a77d65a6ce6c70aacc1ddccf02409e930498521'
        '03b1202f55ca80a2253e02738fc5ab8257d2bcdb86db6f6f426ddc57890626631ccb906961849e0bda3b298baf67e4f6'
        '43597c1cbc20a71747a4bfbe1cb873b63e5de33e585aff9dd079595c05646454acb248811c1390ebeb25198164cb37cb'
        'f1bf537b48eafefa0790c9fa06101d62c673909c650d85c56e59dd24244acae2bd038e58122502c68f098fcbe23b27f3'
        'b2f886eb3ccef93c6f681227eb6b90245eff66413301471306f2558c2256aca1451c620b5c0256116b891fdc621738e0'
        '31b9bd2a8b4f201b4d6de3bc5cfdd960a3229a8e5d169fb16579597ca9ab8db79b436f3876bf5cfd72d87835fc446ad7'
        'd57831dcdfd046705b3bcbe4b90b84cf72abf5dc6f5754386f770e3a3547264f99c655ab32b7e7e0a9dba21319db9d3a'
        '51d6aa74a7cfc4d4599ff9adca9f6091d021f59d3255cade2932b71ba54e708be56ddf786ff7ffd0fb0b504b01021403'
        '140000000800e4928d5dc94f1ab0eb000000ae0100001300000000000000000000008001000000005b436f6e74656e74'
        '5f54797065735d2e786d6c504b01021403140000000800e4928d5db9814471b00000002a0100000b0000000000000000'
        '00000080011c0100005f72656c732f2e72656c73504b01021403140000000800e4928d5d16a011872602000084080000'
        '1100000000000000000000008001f5010000776f72642f646f63756d656e742e786d6c504b05060000000003000300b9'
        '0000004a0400000000', 'hex'));
INSERT INTO tb_reportdetal (reportid, reportdetaltype, textfind, textreplace, reportdetasql) VALUES
    ('019dcc9d-4c68-7439-a17d-e4020087853f', 1, '[sohopdong]', 'sohopdong', NULL),
    ('019dcc9d-4c68-7439-a17d-e4020087853f', 1, '[ngayky]', 'ngayky', NULL),
    ('019dcc9d-4c68-7439-a17d-e4020087853f', 1, '[nhacungcap]', 'nhacungcap', NULL),
    ('019dcc9d-4c68-7439-a17d-e4020087853f', 1, '[daidien]', 'daidien', NULL),
    ('019dcc9d-4c68-7439-a17d-e4020087853f', 1, '[chucvu]', 'chucvu', NULL),
    ('019dcc9d-4c68-7439-a17d-e4020087853f', 1, '[tienhang]', 'tienhang', NULL),
    ('019dcc9d-4c68-7439-a17d-e4020087853f', 1, '[tienthue]', 'tienthue', NULL),
    ('019dcc9d-4c68-7439-a17d-e4020087853f', 1, '[tongtien]', 'tongtien', NULL),
    ('019dcc9d-4c68-7439-a17d-e4020087853f', 1, '[bangchu]', 'bangchu_tongtien', NULL),
    ('019dcc9d-4c68-7439-a17d-e4020087853f', 3, '[bang_hanghoa]', NULL,
    'SELECT row_number() OVER (ORDER BY contractdataid) AS "STT", ctd_itemname AS "Tên hàng",
        ctd_itemunit AS "ĐVT", ctd_itemquantity AS "Số lượng", ctd_itemprice AS "Đơn giá",
        ctd_itemtotalamount AS "Thành tiền" FROM tb_contractdata
    WHERE contractid = @contractid ORDER BY contractdataid');
INSERT INTO tb_report (reportid, reportname, reporttype, reportenable, reportfilename, reportsql, reportvalue)
VALUES ('019dcf68-3710-7853-8c4c-f979b0fe6fc7', 'Phụ lục hợp đồng', 16, false, 'phuluc.docx',
    'SELECT c.contractid, c.contract_masterid, c.contractcode AS filename, c.contractcode AS sophuluc,
        m.contractcode AS sohopdong, to_char(m.ct_decisiondate, ''DD/MM/YYYY'') AS ngayhopdong, to_char(c.ct_decisiondate, ''DD/MM/YYYY'') AS ngayky,
        c.ct_suppliername AS nhacungcap, c.ct_representative AS daidien, c.ct_resentativeposition AS chucvu,
        replace(to_char(c.contractsubtotal, ''FM999,999,999,990''), '','', ''.'') AS tienhang, replace(to_char(c.contractvatamount, ''FM999,999,999,990''), '','', ''.'') AS tienthue,
        replace(to_char(c.contracttotalamount, ''FM999,999,999,990''), '','', ''.'') AS tongtien, c.contracttotalamount AS bangchu_tongtien
    FROM tb_contract c JOIN tb_contract m ON m.contractid = c.contract_masterid
    WHERE c.contract_masterid = @contractid ORDER BY c.contractid',
    decode(
        '504b0304140000000800e4928d5dc94f1ab0eb000000ae010000130000005b436f6e74656e745f54797065735d2e786d'
        '6c7d50bd4ec33010de790acb2b8a1d181042493af03302437980937d492cecb3e5734bfbf6386de9800ae3ddf7abaf5b'
        'ed82175bccec22f5f246b5522099681d4dbdfc58bf34f7527001b2e023612ff7c872355c75eb7d4216554cdccbb994f4'
        'a0359b1903b08a09a92263cc014a3df3a413984f9850dfb6ed9d36910a5269cae22187ee0947d8f8229e77f57d2c92d1'
        'b3148f47e292d54b48c93b03a5e27a4bf6574a734a505579e0f0ec125f5782d4171316e4ef8093eead2e939d45f10eb9'
        'bc42a82cfd15b3d5369a4da84af5bfcd859e711c9dc1b37e714b391a64ae9307afce4800473ffdf561eee11b504b0304'
        '140000000800e4928d5db9814471b00000002a0100000b0000005f72656c732f2e72656c738dcf3b0ec2300c06e09d53'
        '44de695a068450932e08a92b2a078812378d681e4ac2a3b7270303200646dbbf3fcb6df7b033b9614cc63b064d550341'
        '27bd324e33380fc7f50e48cac229317b870c164cd0f1557bc259e4b29326131229884b0ca69cc39ed22427b422553ea0'
        '2b93d1472b7229a3a641c88bd0483775bda5f1dd00fe61925e3188bd6a800c4bc07f6c3f8e46e2c1cbab45977f9cf84a'
        '1459448d99c1dd4745d5ab5d1516286fe9c78bfc09504b0304140000000800e4928d5dbeef8274470200005809000011'
        '000000776f72642f646f63756d656e742e786d6ccd56cf6fd33014bef357583ec3926ea894a8e9c490c62460aa583955'
        '15721dd70e24b6153b2ddd8d135706e2c06de387045c10e2d61c3864ff48fe139e937613d238705a2ecf7e7ece7bdff7'
        'fcc5727ff7659aa039cb4cac64883b5b3e464c5215c59287f8e968ff560f2363898c48a2240bf19219bc3bb8d15f0491'
        'a279caa44590419a60116261ad0e3ccf50c15262b6946612623395a5c4829b716fa1b248678a3263a0409a78dbbedff5'
        '52124b3c809453152ddda86b33ccdcf09ca2453027498829146319f6067def22da98f57c5f496b603731348e433c8a53'
        '66d0215ba0272a25124344dc93e68a885717afad39de94dbeeae4badd3d74403a3098536e88c1996cd191e0c0faae233'
        '7a04e63e82e9c7213a7f53156f0f1fb84f6d93a0417c6dccfe9bd351559c04686c94167992d30992bc3c5da2b1e464f9'
        '6239f937b3eb04fdb0fc9a222b9842a22a3e69747e5215ef244706c8382e42e94849fe1799cd5a3b19ed95df259a9667'
        '12ce420a4273c929d12d050baa5f9dc5288aabe2b5031c91388a999cdc4414cee31b45f3aaf802eb54e4749eb794c441'
        '790a8a11e52f12b413e0784a247f26c008455adac41148e095842e422fe1c02da8c0019e6cfec856a3b622af56bfd7b0'
        'c1616d875d15ef41b2b42a3e34dd86ebcc416f39ecbd6af5d3c186abe107a076aa868be16a411b466d934cf32357089e'
        '1a9dce5dbf5ba38279b7b7d36b7068fe9864b06a95767b766ebb2d59cc85bd74a7ca5a955efa099bb9e81dbf53e76324'
        '6259887de7cc94b2170ecfedda69086e60799b778b77f9261afc01504b01021403140000000800e4928d5dc94f1ab0eb'
        '000000ae0100001300000000000000000000008001000000005b436f6e74656e745f54797065735d2e786d6c504b0102'
        '1403140000000800e4928d5db9814471b00000002a0100000b000000000000000000000080011c0100005f72656c732f'
        '2e72656c73504b01021403140000000800e4928d5dbeef827447020000580900001100000000000000000000008001f5'
        '010000776f72642f646f63756d656e742e786d6c504b05060000000003000300b90000006b0400000000', 'hex'));
INSERT INTO tb_reportdetal (reportid, reportdetaltype, textfind, textreplace, reportdetasql) VALUES
    ('019dcf68-3710-7853-8c4c-f979b0fe6fc7', 1, '[sohopdong]', 'sohopdong', NULL),
    ('019dcf68-3710-7853-8c4c-f979b0fe6fc7', 1, '[sophuluc]', 'sophuluc', NULL),
    ('019dcf68-3710-7853-8c4c-f979b0fe6fc7', 1, '[ngayhopdong]', 'ngayhopdong', NULL),
    ('019dcf68-3710-7853-8c4c-f979b0fe6fc7', 1, '[ngayky]', 'ngayky', NULL),
    ('019dcf68-3710-7853-8c4c-f979b0fe6fc7', 1, '[nhacungcap]', 'nhacungcap', NULL),
    ('019dcf68-3710-7853-8c4c-f979b0fe6fc7', 1, '[daidien]', 'daidien', NULL),
    ('019dcf68-3710-7853-8c4c-f979b0fe6fc7', 1, '[chucvu]', 'chucvu', NULL),
    ('019dcf68-3710-7853-8c4c-f979b0fe6fc7', 1, '[tienhang]', 'tienhang', NULL),
    ('019dcf68-3710-7853-8c4c-f979b0fe6fc7', 1, '[tienthue]', 'tienthue', NULL),
    ('019dcf68-3710-7853-8c4c-f979b0fe6fc7', 1, '[tongtien]', 'tongtien', NULL),
    ('019dcf68-3710-7853-8c4c-f979b0fe6fc7', 1, '[bangchu]', 'bangchu_tongtien', NULL),
    ('019dcf68-3710-7853-8c4c-f979b0fe6fc7', 3, '[bang_hanghoa]', NULL,
    'SELECT row_number() OVER (ORDER BY contractdataid) AS "STT", ctd_itemname AS "Tên hàng",
        ctd_itemunit AS "ĐVT", ctd_itemquantity AS "Số lượng", ctd_itemprice AS "Đơn giá",
        ctd_itemtotalamount AS "Thành tiền" FROM tb_contractdata
    WHERE contractid = @contractid OR (contractid = @contract_masterid
        AND NOT EXISTS (SELECT 1 FROM tb_contractdata WHERE contractid = @contractid))
    ORDER BY contractdataid');
