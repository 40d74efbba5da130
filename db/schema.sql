-- The user11 database of Agents: tables, then a few sample rows for each window.
CREATE TABLE producttype (
    id serial PRIMARY KEY,
    title text NOT NULL
);

CREATE TABLE agent (
    id serial PRIMARY KEY,
    title text NOT NULL,
    inn text,
    kpp text,
    directorname text,
    phone text,
    address text,
    email text,
    image text,
    priority integer NOT NULL DEFAULT 0
);

CREATE TABLE product (
    id serial PRIMARY KEY,
    title text NOT NULL,
    producttypeid integer REFERENCES producttype (id),
    articlenumber text NOT NULL,
    description text,
    image text,
    productionpersoncount integer,
    mincostforagent numeric(10, 2) NOT NULL
);

CREATE TABLE productsale (
    id serial PRIMARY KEY,
    agentid integer NOT NULL REFERENCES agent (id),
    productid integer NOT NULL REFERENCES product (id) ON DELETE CASCADE
);

INSERT INTO producttype (title) VALUES ('Инструменты'), ('Отделочные материалы');

INSERT INTO agent (title, inn, kpp, directorname, phone, address, email, priority) VALUES
    ('ООО «Вектор»', '7701234567', '770101001', 'Иванов Пётр Сергеевич', '+7 495 111-22-33',
     'Москва, ул. Ленина, 1', 'info@vector.example', 10),
    ('АО «Гранит»', '7802345678', '780201001', 'Смирнова Анна Олеговна', '+7 812 222-33-44',
     'Санкт-Петербург, Невский пр., 20', 'office@granit.example', 25),
    ('ИП Кузнецов', '5403456789', '540301001', 'Кузнецов Олег Иванович', '+7 383 333-44-55',
     'Новосибирск, ул. Мира, 5', 'kuznetsov@mail.example', 5);

INSERT INTO product (title, producttypeid, articlenumber, description, productionpersoncount, mincostforagent) VALUES
    ('Дрель ударная', 1, 'DR-100', 'Дрель на 800 Вт', 4, 3500.00),
    ('Молоток', 1, 'ML-200', 'Молоток 500 г', 2, 450.50),
    ('Краска белая', 2, 'KR-300', 'Водоэмульсионная, 10 л', 3, 1200.00),
    ('Обои флизелиновые', 2, 'OB-400', 'Рулон 10 м', 5, 890.90);

INSERT INTO productsale (agentid, productid) VALUES
    (1, 1), (1, 2), (1, 3),
    (2, 2), (2, 4),
    (3, 1), (3, 3), (3, 4);
